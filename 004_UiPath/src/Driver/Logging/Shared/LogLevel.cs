/*
 * Orders logging verbosity from Off at zero up to Verbose.
 */
namespace UiPath.Driver.Logging.Shared
{
    internal enum LogLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4,
        Verbose = 5
    }
}
