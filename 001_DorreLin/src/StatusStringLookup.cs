using DorreLin.Resources;

namespace DorreLin
{
    /// <summary>
    /// Turns the status string id that the server sends in the line status into its text.
    /// </summary>
    public class StatusStringLookup
    {
        // Ids 1 to 17, in the order the strings stand in StringResources.
        private static readonly string[] StatusStringNames =
        {
            "IDS_STATUS_ALARM",
            "IDS_STATUS_ANFAHREN",
            "IDS_STATUS_CHECK_START_PRUEFEN",
            "IDS_STATUS_MANUALMODE_EXT",
            "IDS_STATUS_MANUALMODE_INT",
            "IDS_STATUS_NOTENEABLED",
            "IDS_STATUS_PRUEFEN",
            "IDS_STATUS_REFFAHRT",
            "IDS_STATUS_REFREFMESSUNG_BB_ENDE",
            "IDS_STATUS_REFREFMESSUNG_BB_PRUEFEN",
            "IDS_STATUS_REFREFMESSUNG_BB_READY",
            "IDS_STATUS_SETUPMODE",
            "IDS_STATUS_START",
            "IDS_STATUS_VORALARM",
            "IDS_STATUS_WAITAFTERQUIT",
            "IDS_STATUS_WAITFORQUIT",
            "IDS_STATUS_WAITFORSTART",
        };

        /// <summary>
        /// 0 and unknown ids give an empty string.
        /// </summary>
        public string GetStatusString(int id)
        {
            if (id < 1 || id > StatusStringNames.Length)
                return "";
            return StringResources.ResourceManager.GetString(StatusStringNames[id - 1], StringResources.Culture);
        }
    }
}
