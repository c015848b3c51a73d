/*
 * Holds the reply address and display name attached to an outgoing email model.
 */
namespace Portals.Models
{
    public class ReplyTo
    {
        public string email { get; set; }
        public string name { get; set; }
    }
}
