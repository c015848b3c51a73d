/*
 * Two shapes for a Typeform form's thank-you and welcome screens, each only a ref and a title.
 */
namespace Portals.Models.TypeForms
{
    public class ThankyouScreen
    {
        public string @ref { get; set; }
        public string title { get; set; }
    }

    public class WelcomeScreen
    {
        public string @ref { get; set; }
        public string title { get; set; }
    }
}
