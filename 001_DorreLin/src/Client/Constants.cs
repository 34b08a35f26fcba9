using System;

namespace DorreLin.Client
{
    /// <summary>
    /// Shared numeric codes and sizes for the protocol with the server; changing a value here
    /// changes what is sent on the wire, so both sides must agree.
    /// </summary>
    public static class Commands
    {
        // ***********************  Client Socket Configuration ***********************
        public const uint DORRELIN_SOCKET_SENDTIMEOUTMILLISECONDS = 15000;
        /// <summary>
        /// All timeouts and delays here are in milliseconds; the send timeout is three times the
        /// receive timeout.
        /// </summary>
        public const uint DORRELIN_SOCKET_RECEIVETIMEOUTMILLISECONDS = 5000;
        public const uint DORRELIN_SOCKET_CONNECTTIMEOUTMILLISECONDS = 30000;
        /// <summary>
        /// Half a second instead of thirty, used when a caller passes withShortTimeout to fail fast
        /// on an unreachable address.
        /// </summary>
        public const uint DORRELIN_SOCKET_CONNECTTIMEOUTMILLISECONDS_SHORT = 500;
        public const uint DORRELIN_CLIENT_MAXRETRIES = 5;
        public const uint DORRELIN_CLIENT_DELAYMILLISECONDS = 200;
        /// <summary>
        /// Upper bound for the retry delay, five times the base delay of 200.
        /// </summary>
        public const uint DORRELIN_CLIENT_MAXDELAYMILLISECONDS = 1000;
        public const uint DORRELIN_CLIENT_RESETTIMEMILLISECONDS = 10000;
        public const uint SIZE_FDSSCL_LINE_STATUS = 200;

        // SmApp vs Robots Shared Manager Settings
        // Command Index
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR = -1;                 // Server side code Communication Error                                    
        /// <summary>
        /// Error codes are negative and signed, so they never collide with the unsigned command
        /// codes from 100 upward.
        /// </summary>
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_NO_SERVER = -2;       // Server side no Socket available
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_NO_THREAD = -3;       // Server side no Thread for viewer available
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_POST_THREAD = -4;     // Server side could not post command to thread
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_PREPARE_RECEIVE = -5;   // Server side could not mark thread for end receive
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_TIMEOUT = -6;       // Server side thread timeout
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_NO_CMD = -7;            // command not executed because bufdatareceive == NULL
        /// <summary>
        /// Codes -8 and -9 are not defined here; a reply carrying them matches none of these names.
        /// </summary>
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_INVALID_CMD = -10;      // invalid command received; missing option
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_INVALID_PARAM_SIZE = -11;// invalid parameter size received; size error
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_INVALID_PARAM = -12;    // invalid parameter passed; up to individual command
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_EXECUTE_CMD = -13; // could not execute command (normally lesson error)
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_SERVER_SHUTDOWN = -14; // command not executed because server is down
        public const int ELVAZO_FDSSCL_CMDCODE_ERROR_ACCESS_DENIED = -15; // command not executed because user has no access rights to lesson (normally system error)

        // independent a.k.a. immanent commands
        public const uint ELVAZO_FDSSCL_CMDCODE_APP_INTERFACES = 100;    // SW date & time, Interf Version, FDSII name, no of sectors
        /// <summary>
        /// Command codes are not contiguous (108, 110 to 125 and others are skipped), so they
        /// cannot be used as array indexes.
        /// </summary>
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_CONFIG_GET = 101;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_STATUS = 102;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_LIVEIMAGE = 103;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_SETMODE = 104;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_SNKCMD = 105;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS = 106;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_RESETALARMS = 107;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_IR = 109;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_VISLIVEIMAGE = 126;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_SECTIMAGE_VIS = 128;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMASTATUS = 131;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAIMAGE_IR = 132;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_TOURPOS_FROMPAN = 133;
        public const uint ELVAZO_FDSSCL_CMDCODE_LINE_PANORAMAINFO = 141;

        /// <summary>
        /// Application-level commands start at 205, apart from the per-line commands in the 100
        /// range.
        /// </summary>
        public const uint ELVAZO_FDSSCL_CMDCODE_APP_MAP1 = 205;             // available line numbers, one per string
        public const uint ELVAZO_FDSSCL_CMDCODE_APP_MAPX = 206;             // line numbers, each with status info, one string per line
        public const uint ELVAZO_FDSSCL_CMDCODE_APP_DORRELIN_CLIENT = 208;   // register an app as DorreLin Client

        // pointers on reserve buffer
        public const uint NUM_APP_RESERVE_BOOL = 6;
        public const uint NUM_LINE_RESERVE_BOOL = 1;
        public const uint NUM_AppWith_RESERVE_BOOL = 7;
        public const uint NUM_LineWith_RESERVE_BOOL = 6;

        // string sizes
        public const uint ELVAZO_FDSSCL_MAXCHAR_STATUSSTR = 60;             // for status info strings
        public const uint ELVAZO_FDSSCL_MAXCHAR_BBSTATUSSTR = 30;     // max characters for detailed InfoString about status and BB connection
        public const uint ELVAZO_FDSSCL_MAXCHAR_LINENAME = 40;              // for line names
        public const uint ELVAZO_FDSSCL_MAXCHAR_CAMIDSTR = 10;
        /// <summary>
        /// Despite the similar name, this limit is 20 characters, twice the CAMIDSTR limit of 10.
        /// </summary>
        public const uint ELVAZO_FDSSCL_MAXCHAR_CAMIFSTR = 20;       // for strings with camera ids
        public const uint ELVAZO_FDSSCL_MAXCHAR_INTERFACE = 20;             // for interface versions
        /// <summary>
        /// These two limits are counted in words, unlike the MAXCHAR limits above.
        /// </summary>
        public const uint ELVAZO_FDSSCL_MAXWORD_DORRELIN_NAME = 32; // max string for SmApp vs Robots Shared Manager Name
        public const uint ELVAZO_FDSSCL_MAXWORD_DORRELIN_CLIENT_FIREBASETOKEN = 256; // max string for SmApp vs Robots Shared Manager Firebase Token

        // Fire Detection System Advanced
        public const uint MAX_FDS_SECTORS_ALL = 256;      // total maximum of IR sectors
        /// <summary>
        /// 36 lines sharing the 256-sector total leaves about seven sectors per line when every
        /// line is in use.
        /// </summary>
        public const uint MAX_FDS_LINES = 36;
    }
}
