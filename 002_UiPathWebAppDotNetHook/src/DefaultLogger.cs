/*
 * Adapts the common `ILogger` interface to the hook's `Logger`, passing error, info and warning
 * messages through unchanged.
 */
using UiPath.ManagedDotNetHook;

namespace UiPath.WebAppDotNetHook
{
    class DefaultLogger : UiPath.Common.ILogger
    {
        public void Error(string msg)
        {
            Logger.DTError(msg);
        }

        public void Info(string msg)
        {
            Logger.DTInfo(msg);
        }

        public void Warning(string msg)
        {
            Logger.DTWarning(msg);
        }
    }
}
