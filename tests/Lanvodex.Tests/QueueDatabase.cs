using System.Configuration;
using System.Data.Common;
using System.IO;

namespace Lanvodex.Tests
{
    /// <summary>
    /// Makes the queue table anew from the module's schema in the tests' SQLite file.
    /// </summary>
    public static class QueueDatabase
    {
        public static void Reset()
        {
            var settings = ConfigurationManager.ConnectionStrings["SitecoreLocalization"];
            var factory = DbProviderFactories.GetFactory(settings.ProviderName);
            using (var connection = factory.CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "DROP TABLE IF EXISTS TranslationQueue;" + File.ReadAllText(Schema);
                command.ExecuteNonQuery();
            }
        }

        private static string Schema => Path.Combine(Root, "003_LanvodexConnector", "Database", "TranslationQueue.sql");

        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Lanvodex.sln")))
                {
                    dir = dir.Parent;
                }

                return dir.FullName;
            }
        }
    }
}
