using System;
using System.IO;
using UiPath.Driver.Logging.Shared;
using UiPath.Portable.Shared.Services.Contracts;
using UiPath.Portable.Shared.Services.Impl;
using Xunit;

namespace Tests
{
    public class PipeFileServiceTests
    {
        /// <summary>
        /// IsWindows defaults to false, so pipe names go under /tmp/. Only the load-testing
        /// variable is answered; every other name reads as null.
        /// </summary>
        private class FakeEnvironment : IEnvironmentProvider, IPlatformInformation
        {
            public string SessionId;
            public bool IsWindows { get; set; }
            public string GetEnvironmentVariableForCurrentProcess(string name) =>
                name == "UIPATH_LOAD_TESTING_SESSION_ID" ? SessionId : null;
        }

        [Fact]
        public void GetPipeName_OnThisMachine_IsUnderTmpPerBrowserProfileAndAccount()
        {
            // This runs against the real machine, so it expects a non-Windows host with no
            // load-testing session set. The name is the default root, then the browser and the two
            // numbers, each joined by a dot.
            var service = new PipeFileService(new EnvironmentProvider(), new PlatformInformation());
            Assert.Equal("/tmp/UiPath.BrowserBridge.Portable.Pipe.Firefox.3.4", service.GetPipeName(BrowserNamePortable.Firefox, 3, 4));
        }

        [Fact]
        public void GetPipeName_OnWindows_StripsThePipeRoot()
        {
            var env = new FakeEnvironment { IsWindows = true };
            var service = new PipeFileService(env, env, "X");
            // On Windows the name has no /tmp/ prefix, and a /tmp/ path comes back from
            // GetPipeNameFromPipePath unchanged.
            Assert.Equal("X.Chrome.0.1", service.GetPipeName(BrowserNamePortable.Chrome, 0, 1));
            Assert.Equal("/tmp/X", service.GetPipeNameFromPipePath("/tmp/X"));
        }

        [Fact]
        public void GetPipeName_InALoadTestingSession_CarriesTheSession()
        {
            var env = new FakeEnvironment { SessionId = "7" };
            var service = new PipeFileService(env, env, "X");
            // The session goes onto the root as "_LT_" plus its id, ahead of the browser part: "X"
            // becomes "X_LT_7".
            Assert.Equal("/tmp/X_LT_7.MsEdge.1.2", service.GetPipeName(BrowserNamePortable.MsEdge, 1, 2));
        }
    }

    /// <summary>
    /// Log reads UIPATH_LOG_LEVEL once per type initialization, so each case runs in an AppDomain
    /// of its own.
    /// </summary>
    public class LogTests
    {
        /// <summary>
        /// MarshalByRefObject keeps WriteInfo running inside the other domain, so Log and Console
        /// there are fresh and only the string crosses back.
        /// </summary>
        public class LogProbe : MarshalByRefObject
        {
            public string WriteInfo(string message)
            {
                var captured = new StringWriter();
                // This swaps standard error for the probe's domain only, which is where Log
                // writes.
                Console.SetError(captured);
                Log.Info(message);
                return captured.ToString();
            }
        }

        private static string WriteInfoInFreshDomain(string logLevel, string message)
        {
            // The variable is process-wide and must be set before the new domain first touches
            // Log. xUnit runs the tests of one class one at a time, so these cases don't see each
            // other's level.
            Environment.SetEnvironmentVariable("UIPATH_LOG_LEVEL", logLevel);
            var domain = AppDomain.CreateDomain("log", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var probe = (LogProbe)domain.CreateInstanceAndUnwrap(typeof(LogProbe).Assembly.FullName, typeof(LogProbe).FullName);
                return probe.WriteInfo(message);
            }
            finally
            {
                // The domain is unloaded first and the variable cleared after, so later tests
                // start with no level set.
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("UIPATH_LOG_LEVEL", null);
            }
        }

        [Fact]
        public void Info_WithLogLevelSet_ReachesStandardError()
        {
            // The bracket holds the calling file's name (PortableTests, not LogProbe), the method
            // and a line number from 1 up.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} Info \[PortableTests\.WriteInfo:[1-9]\d*\] hello\r?\n$", WriteInfoInFreshDomain("1", "hello"));
        }

        [Fact]
        public void Info_WithoutLogLevel_IsDropped()
        {
            // With no level set, nothing at all is written, not even a line end.
            Assert.Equal("", WriteInfoInFreshDomain(null, "hello"));
        }

        [Fact]
        public void Info_LongMessage_IsCutToTheMaximumSize()
        {
            string written = WriteInfoInFreshDomain("1", new string('a', 15000));
            // Counting from "] " leaves out the timestamp and caller prefix. 15000 characters are
            // cut to 10240, so the expected length is 2 + 10240 + the line end, e.g. 10243 with a
            // one-character line end.
            Assert.Equal("] ".Length + 10240 + Environment.NewLine.Length, written.Length - written.IndexOf("] "));
        }
    }
}
