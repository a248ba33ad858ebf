/*
 * Gets probe script results and prepares file paths. RunProbeScript needs Settings.Current loaded
 * first. On 10.x it finds the script class by its attribute, runs it over a DataContext on the
 * configured connection and serializes the result to XML. On both versions it then deserializes
 * that same file, so on 9.x the file must already be there.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Brironix.ERPAnalyser.Core
{
    public static class Utils
    {
        /// <summary>
        /// Gives the result of the probe script registered under name, kept in
        /// BackupDataDirectory/name.xml. On 10.x the script is run against the ERP database and
        /// its result written there first; on 9.x the file is the export left by the ERP session.
        /// </summary>
        public static T RunProbeScript<T>(string name)
        {
            var environment = Settings.Current.CurrentEnvironment;
            var path = Path.Combine(Settings.Current.BackupDataDirectory, name + ".xml");
            var serializer = new XmlSerializer(typeof(T));

            if (environment.IsE10)
            {
                // Single throws unless exactly one type in this assembly carries the attribute
                // with this name, so a missing or duplicated registration fails here.
                var scriptType = typeof(Utils).Assembly.GetTypes().Single(type =>
                    type.GetCustomAttributes(typeof(ProbeScriptAttribute), false)
                        .Any(attribute => ((ProbeScriptAttribute)attribute).Name == name));
                var script = (ProbeScript<T>)Activator.CreateInstance(scriptType);
                // Type.GetType with true throws when the configured name can't be resolved; the
                // chosen type needs a constructor taking the connection string.
                var connectionType = string.IsNullOrEmpty(environment.DbConnectionType)
                    ? typeof(SqlConnection)
                    : Type.GetType(environment.DbConnectionType, true);

                using (var connection = (IDbConnection)Activator.CreateInstance(connectionType, environment.ConnectionString))
                {
                    script.Db = new DataContext(connection);
                    var result = script.Run();
                    // The backup folder may not exist yet, and File.Create fails without it.
                    CreateDirectoryFromFileName(path);
                    using (var writer = File.Create(path))
                    {
                        serializer.Serialize(writer, result);
                    }
                }
            }

            // On 9.x a missing export makes OpenRead throw FileNotFoundException.
            using (var reader = File.OpenRead(path))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static string MakeValidFileName(string name)
        {
            // Each invalid character becomes '_' and the length is unchanged, e.g. "a/b" gives
            // "a_b".
            return string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }

        public static void CreateDirectoryFromFileName(string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
