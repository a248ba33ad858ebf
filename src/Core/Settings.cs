using System.IO;
using System.Xml.Serialization;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// The analyser's settings, read from the settings file that the program is started with.
    /// </summary>
    public class Settings
    {
        public static Settings Current { get; set; }

        public string BackupDataDirectory { get; set; }

        public EnvironmentSettings CurrentEnvironment { get; set; }

        public static Settings Load(string path)
        {
            using (var reader = File.OpenRead(path))
            {
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(reader);
            }
        }
    }

    public class EnvironmentSettings
    {
        public bool IsE10 { get; set; }

        /// <summary>
        /// Comma-separated folders, as Progress gives its PROPATH.
        /// </summary>
        public string ProPath { get; set; }

        /// <summary>
        /// Assembly-qualified name of the ADO.NET connection class; SQL Server's when empty.
        /// </summary>
        public string DbConnectionType { get; set; }

        public string ConnectionString { get; set; }
    }
}
