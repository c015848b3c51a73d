namespace Models
{
    public class Participate
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool WrapUpNotify { get; set; }
        public bool ReportNotify { get; set; }
        public bool ReportNoticeNotify { get; set; }
        public bool IsUnsubscribed { get; set; }

        /// <summary>
        /// A participant gets mail while it has an address and has not unsubscribed.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Email) && !IsUnsubscribed;
        }
    }
}
