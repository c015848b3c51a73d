/*
 * Three integration kinds with implicit numbering, so Google is zero and the default.
 */
namespace Portals.Models
{
    public enum IntegrationType
    {
        Google,
        Microsoft,
        Other
    }

}
