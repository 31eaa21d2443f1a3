using System;
using UiPath.Portable.Shared.Services.Contracts;
using UiPath.Portable.Shared.Services.Impl;

namespace Examples
{
    /// <summary>
    /// Builds the pipe file service as its callers do and prints the pipe name of each browser.
    /// </summary>
    internal static class PortableExample
    {
        public static void Run()
        {
            var service = new PipeFileService(new EnvironmentProvider(), new PlatformInformation());
            const int profile = 1, account = 2;
            foreach (BrowserNamePortable browser in Enum.GetValues(typeof(BrowserNamePortable)))
            {
                Console.WriteLine($"{browser} profile={profile} account={account}: {service.GetPipeName(browser, profile, account)}");
            }
        }
    }
}
