using System.IO;
using ApiStub;

namespace Portals.Models.Tests
{
    /// <summary>
    /// The Typeform + SendGrid stand-in, started once in this process on the address the seeded settings name.
    /// </summary>
    public static class ApiStandIn
    {
        public static readonly Stub Stub = Stub.Start(Path.Combine(Path.GetTempPath(), "apistub-tests"));
    }
}
