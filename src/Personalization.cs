/*
 * Wraps the recipient list for one message; the constructor keeps a reference to the given list.
 */
using System.Collections.Generic;

namespace Portals.Models
{
    public class Personalization
    {
        public Personalization( List<To> ToMail)
        {
            to = ToMail;
        }
        public List<To> to { get; set; }
    }
}
