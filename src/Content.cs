/*
 * Holds one part of an outgoing email body: its MIME type and its text.
 */
namespace Portals.Models
{
    public class Content
    {
        public string type { get; set; }
        public string value { get; set; }
    }
}
