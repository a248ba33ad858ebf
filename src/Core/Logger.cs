/*
 * Writes warnings to standard error; an exception adds only its type name, e.g. "WARNING: x
 * (IOException)".
 */
using System;

namespace Brironix.ERPAnalyser.Core
{
    public static class Logger
    {
        public static void LogWarning(string message, Exception exception = null)
        {
            Console.Error.WriteLine(exception == null ? $"WARNING: {message}" : $"WARNING: {message} ({exception.GetType().Name})");
        }
    }
}
