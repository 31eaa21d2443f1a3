/*
 * Static logger that filters messages against a level fixed once at type initialization, packs
 * them into LogEntry values, and passes them to each registered writer. Each level method compares
 * EnabledLevel with its own level, captures the caller's file, line and member through
 * compiler-filled parameters, and hands the entry to Write. Write stamps the time, fills
 * placeholders for missing names, truncates long messages and then calls the writers in list
 * order. The level comes from the UIPATH_LOG_LEVEL environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UiPath.Driver.Logging.Shared
{
    /// <summary>
    /// Passed by value, so Write edits a copy and each writer receives its own copy.
    /// </summary>
    internal struct LogEntry
    {
        public DateTime Timestamp { set; get; }
        public LogLevel Level { set; get; }

        public string Message { set; get; }

        public string FileName { set; get; }

        public int LineNumber { set; get; }

        public string MemberName { set; get; }
    }

    internal static class Log
    {
        public static LogLevel EnabledLevel { get; }
        /// <summary>
        /// Set once from s_MaxMessageSize in the static constructor; Write truncates only while
        /// this has a value.
        /// </summary>
        public static int? MaxMessageSize { get; }

        /// <summary>
        /// Starts with a single StandardErrorLogWriter; Write walks this list by index.
        /// </summary>
        private static readonly List<ILogWriter> s_logWriters = new() { new StandardErrorLogWriter() };

        /// <summary>
        /// Cap in UTF-16 characters, not bytes.
        /// </summary>
        public static readonly int s_MaxMessageSize = 10240;

        static Log()
        {
            // The static constructor runs before any member is used, so every level check sees
            // this value.
            EnabledLevel = GetDefaultLogLevel();
            MaxMessageSize = s_MaxMessageSize;
        }

        private static LogLevel GetDefaultLogLevel() =>
            GetLogLevelFromEnvVar();

        /// <summary>
        /// The compiler fills file, line and member at each call site; callers pass only the
        /// message.
        /// </summary>
        internal static void Info(
            string message,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string member = "")
        {
            // An entry is written only when EnabledLevel is not below LogLevel.Info in the enum's
            // ordering.
            if (EnabledLevel < LogLevel.Info)
            {
                return;
            }

            LogEntry entry = new()
            {
                Level = LogLevel.Info,
                Message = message,
                FileName = GetFileName(file),
                LineNumber = line,
                MemberName = member
            };
            Write(entry);
        }

        internal static void Warning(
            string message,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string member = "")
        {
            if (EnabledLevel < LogLevel.Warning)
            {
                return;
            }

            LogEntry entry = new()
            {
                Level = LogLevel.Warning,
                Message = message,
                FileName = GetFileName(file),
                LineNumber = line,
                MemberName = member
            };
            Write(entry);
        }

        internal static void Error(
            string message,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string member = "")
        {
            if (EnabledLevel < LogLevel.Error)
            {
                return;
            }

            LogEntry entry = new()
            {
                Level = LogLevel.Error,
                Message = message,
                FileName = GetFileName(file),
                LineNumber = line,
                MemberName = member
            };
            Write(entry);
        }

        internal static void Verbose(
            string message,
            [CallerFilePath] string file = "",
            [CallerLineNumber] int line = 0,
            [CallerMemberName] string member = "")
        {
            // Returning early skips building the entry, including the GetFileName path work.
            if (EnabledLevel < LogLevel.Verbose)
            {
                return;
            }

            LogEntry entry = new()
            {
                Level = LogLevel.Verbose,
                Message = message,
                FileName = GetFileName(file),
                LineNumber = line,
                MemberName = member
            };
            Write(entry);
        }

        private static void Write(LogEntry e)
        {
            // Time is taken here, when the entry is written.
            e.Timestamp = DateTime.Now;
            // Placeholders cover callers that pass null explicitly for the caller-info parameters.
            if (e.FileName == null)
            {
                e.FileName = "??";
            }

            if (e.MemberName == null)
            {
                e.MemberName = "??";
            }

            // Limits the message size
            if (e.Message != null)
            {
                if (MaxMessageSize.HasValue)
                {
                    if (e.Message.Length > MaxMessageSize.Value)
                    {
                        // For example, a 12000-character message keeps its first 10240 characters.
                        e.Message = e.Message.Substring(0, MaxMessageSize.Value);
                    }
                }
            }

            // Fan out to all writers
            for (int index = 0; index < s_logWriters.Count; index++)
            {
                // Write has no try/catch, so an exception from one writer propagates to the caller
                // and skips the writers after it.
                ILogWriter writer = s_logWriters[index];
                writer.WriteLog(e);
            }
        }

        private static string GetFileName(string file)
        {
            if (file == null)
            {
                return "??";
            }

            // Backslashes become the platform separator first, so on Linux "C:\src\Log\Logging.cs"
            // becomes "C:/src/Log/Logging.cs" and yields "Logging".
            return Path.GetFileNameWithoutExtension(file.Replace('\\', Path.DirectorySeparatorChar));
        }

        private static LogLevel GetLogLevelFromEnvVar()
        {
            try
            {
                const string EnvVarName = "UIPATH_LOG_LEVEL";
                string envVar = Environment.GetEnvironmentVariable(EnvVarName);
                // Any non-empty value, whatever its text, selects Verbose; unset or empty selects
                // Off.
                if (string.IsNullOrEmpty(envVar))
                {
                    return LogLevel.Off;
                }

                return LogLevel.Verbose;
            }
            catch (Exception)
            {
                // A failing environment read falls back to Off rather than breaking type
                // initialization.
                return LogLevel.Off;
            }
        }
    }
}
