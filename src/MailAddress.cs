namespace Portals.Models
{
    /// <summary>
    /// A person on an invitation; Role is the attendee's role ("Required" or "Optional").
    /// </summary>
    public class MailAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
    }
}
