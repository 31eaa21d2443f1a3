/*
 * Browser identifiers, plus a contract that derives a pipe name from a browser, a process id and a
 * profile id.
 */
namespace UiPath.Portable.Shared.Services.Contracts
{
    internal enum BrowserNamePortable
    {
        Chrome,
        MsEdge,
        Firefox,
        Safari,
        CustomBrowser
    }


    internal interface IPipeFileService
    {
        string GetPipeName(BrowserNamePortable browserName, int processId, int profileId);
    }
}
