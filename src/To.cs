/*
 * Holds one recipient's address and display name, as listed in a Personalization.
 */
namespace Portals.Models
{
    public class To
    {
        public string email { get; set; }
        public string name { get; set; }
    }
}
