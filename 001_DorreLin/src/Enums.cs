/*
 * Enumerations shared by the app: alarm levels, the OK/Error connection state that DorreLinClient
 * sets, four operating modes and three single-member states.
 */
namespace DorreLin
{
    public enum AlarmState
    {
        NoAlarm = 0,
        PreAlarm = 1,
        MainAlarm = 2
    }

    public enum ErrorState
    {
        OK = 0,
        Error = 1
    }

    public enum Mode
    {
        AUTO_MODE = 0,
        MANU_MODE_EXT = 1,
        MANU_MODE_INT = 2,
        SETUP_MODE = 3
    }

    public enum LocalSpotTemp
    {
        Remote = 0
    }

    public enum Usage
    {
        Off = 0
    }

    public enum BBState
    {
        Off = 0
    }
}
