/*
 * Contract for a sink that Log.Write calls once per accepted entry.
 */
namespace UiPath.Driver.Logging.Shared
{
    internal interface ILogWriter
    {
        void WriteLog(LogEntry e);
    }
}
