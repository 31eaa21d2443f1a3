using UiPath.Common;

namespace UiPath.WebAppDotNetHook
{
    internal static class WebAppLogger
    {
        /// <summary>
        /// Logger is settable, and every call goes to whatever Logger holds at the moment of the
        /// call.
        /// </summary>
        public static ILogger Logger { get; set; } = new DefaultLogger();

        public static void Error(string msg)
        {
            Logger.Error(msg);
        }

        public static void Info(string msg)
        {
            Logger.Info(msg);
        }

        public static void Warning(string msg)
        {
            Logger.Warning(msg);
        }
    }
}
