/*
 * Holds the sender address and display name for an outgoing email model.
 */
namespace Portals.Models
{
    public class From
    {
        public string email { get; set; }
        public string name { get; set; }
    }
}
