/*
 * Template kinds with implicit numbering from zero, so survey is the default value.
 */
namespace Portals.Models
{
    public enum TemplateType
    {
        survey,
        finalReport,
        OnetoOne
    }
}
