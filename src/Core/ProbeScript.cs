using System;
using System.Data.Linq;

namespace Brironix.ERPAnalyser.Core
{
    /// <summary>
    /// The name a probe script is registered under; Utils.RunProbeScript finds the script by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProbeScriptAttribute : Attribute
    {
        public ProbeScriptAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class ProbeScript<T>
    {
        public DataContext Db { get; set; }

        public abstract T Run();
    }
}
