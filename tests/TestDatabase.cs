using System;
using System.IO;
using Portals.Models;
using Xunit;

// One process-wide connection string (SQLCONNSTR_Entity): the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Portals.Models.Tests
{
    public static class TestDatabase
    {
        /// <summary>
        /// A new database from the shipped scripts, made the one the code uses.
        /// </summary>
        public static string Fresh()
        {
            var path = Path.Combine(Path.GetTempPath(), "meetings-test-" + Guid.NewGuid().ToString("N") + ".db");
            Environment.SetEnvironmentVariable("SQLCONNSTR_Entity", DatabaseScripts.Create(path));
            return path;
        }

        /// <summary>
        /// Runs the code as on a server whose local time zone is `zone`.
        /// </summary>
        public static T InZone<T>(string zone, Func<T> run)
        {
            var before = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            try
            {
                return run();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", before);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
