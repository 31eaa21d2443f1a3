using System;
using UiPath.ManagedDotNetHook;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Debug switches for the page driver; like the log, they are on when UIPATH_LOG_LEVEL is set.
    /// </summary>
    internal static class DebugVars
    {
        private static bool IsLogLevelSet() => !string.IsNullOrEmpty(CSharpTools.GetEnvironmentVariable("UIPATH_LOG_LEVEL"));

        public static readonly bool s_EnableScriptTracing = IsLogLevelSet();

        public static readonly Lazy<bool> s_EnableBrowserDriverLoggingForFileOutput = new Lazy<bool>(IsLogLevelSet);
    }
}
