using System;
using System.Diagnostics;
using System.Linq;

namespace UiPath.ManagedDotNetHook
{
    /// <summary>
    /// The hook's log, written through System.Diagnostics.Trace.
    /// </summary>
    internal static class Logger
    {
        public static void DTInfo(string msg)
        {
            Trace.TraceInformation(msg);
        }

        public static void DTWarning(string msg)
        {
            Trace.TraceWarning(msg);
        }

        public static void DTError(string msg)
        {
            Trace.TraceError(msg);
        }
    }

    internal static class CSharpTools
    {
        public static string GetEnvironmentVariable(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        /// <summary>
        /// One flag per name, in order: whether an assembly of that simple name is loaded here.
        /// </summary>
        public static bool[] CurrentDomainContainsAssemblies(string[] assemblyNames)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToList();
            return assemblyNames.Select(name => loaded.Contains(name)).ToArray();
        }
    }

    /// <summary>
    /// Logs how long the block it guards took.
    /// </summary>
    internal sealed class PerfCounter : IDisposable
    {
        private readonly string _name;
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        public PerfCounter(string name)
        {
            _name = name;
        }

        public void Dispose()
        {
            Logger.DTInfo($"{_name} took {_watch.ElapsedMilliseconds}ms");
        }
    }
}
