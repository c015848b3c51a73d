using System.Data.SQLite;
using System.IO;

namespace Portals.Models
{
    /// <summary>
    /// Makes a fresh database file from the shipped scripts (Sql/schema.sql, then Sql/settings.sql)
    /// and returns its connection string, the value for SQLCONNSTR_Entity.
    /// </summary>
    public static class DatabaseScripts
    {
        public static string Create(string path)
        {
            var connectionString = "Data Source=" + path;
            SQLiteConnection.CreateFile(path);
            using (var connection = new SQLiteConnection(connectionString))
            {
                connection.Open();
                foreach (var script in new[] { "schema.sql", "settings.sql" })
                {
                    using (var reader = new StreamReader(typeof(DatabaseScripts).Assembly.GetManifestResourceStream("Portals.Models.Sql." + script)))
                    using (var command = new SQLiteCommand(reader.ReadToEnd(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            return connectionString;
        }
    }
}
