namespace DorreLin
{
    /// <summary>
    /// One push message; lists of them are stored as JSON by the platform service.
    /// </summary>
    public class Notification
    {
        public Notification(string title, string message, bool isNew, string date)
        {
            Title = title;
            Message = message;
            IsNew = isNew;
            Date = date;
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public bool IsNew { get; set; }
        /// <summary>
        /// UTC time in round-trip format ("O").
        /// </summary>
        public string Date { get; set; }
    }
}
