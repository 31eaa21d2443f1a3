using System;

namespace UiPath.Driver.Logging.Shared
{
    /// <summary>
    /// Writes each entry as one line on standard error.
    /// </summary>
    internal class StandardErrorLogWriter : ILogWriter
    {
        public void WriteLog(LogEntry e)
        {
            Console.Error.WriteLine($"{e.Timestamp:yyyy-MM-dd HH:mm:ss.fff} {e.Level} [{e.FileName}.{e.MemberName}:{e.LineNumber}] {e.Message}");
        }
    }
}
