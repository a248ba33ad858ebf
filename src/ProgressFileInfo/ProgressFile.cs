using System.IO;
using System.Linq;

namespace Brironix.ERPAnalyser.ProgressFileInfo
{
    /// <summary>
    /// A Progress 4GL source file found on the environment's ProPath.
    /// </summary>
    public class ProgressFile
    {
        private readonly string _text;

        public ProgressFile(string fullPath, string proPath)
        {
            _text = File.ReadAllText(fullPath);
        }

        /// <summary>
        /// Blank lines are not counted.
        /// </summary>
        public int LinesOfCode
        {
            get { return _text.Split('\n').Count(line => line.TrimEnd('\r').Length > 0); }
        }

        /// <summary>
        /// Finds fileName in the first folder of the comma-separated proPath that holds it.
        /// </summary>
        public static bool GetFirstProgressFileFromProPath(string proPath, string fileName, out string fullPath)
        {
            fullPath = proPath.Split(',')
                .Select(folder => Path.Combine(folder.Trim(), fileName))
                .FirstOrDefault(File.Exists);
            return fullPath != null;
        }

        public void Save(string path)
        {
            File.WriteAllText(path, _text);
        }
    }
}
