/*
 * Builds named-pipe names for portable browser connections from a platform pipe root, a lazily
 * resolved base name, the browser name, and the profile and account numbers. On Windows the
 * pipe-root prefix is stripped again, so callers get the bare pipe name; elsewhere the full /tmp/
 * path is returned.
 */
using System;
using System.Collections.Concurrent;
using UiPath.Driver.Logging.Shared;
using UiPath.Portable.Shared.Services.Contracts;

namespace UiPath.Portable.Shared.Services.Impl;

internal class PipeFileService : IPipeFileService
{
    private Lazy<string> _lazyPipeNameBase;
    public string PipeNameBase => _lazyPipeNameBase.Value;
    private IPlatformInformation PlatformInformation { get; set; }
	public PipeFileService(IEnvironmentProvider environmentProvider, IPlatformInformation platformInformation) : this(environmentProvider, platformInformation, "UiPath.BrowserBridge.Portable.Pipe")
    {
    }
    public PipeFileService(IEnvironmentProvider environmentProvider, IPlatformInformation platformInformation, string pipeNameBase)
    {
        // The base is resolved on the first read of PipeNameBase, so the environment lookup and
        // log lines run only then.
        _lazyPipeNameBase = new Lazy<string>(() =>
        {
            var platf = environmentProvider.GetEnvironmentVariableForCurrentProcess("UIPATH_LOAD_TESTING_SESSION_ID");
            if (platf != null)
            {
                // A base of "X" with session id "7" becomes "X_LT_7", giving each load-testing
                // session its own pipes.
                pipeNameBase = pipeNameBase + "_LT_" + platf;

                Log.Info($"UIPATH_LOAD_TESTING_SESSION_ID has value {platf}");
            }

            Log.Info($"Using pipeNameBase: {pipeNameBase}");

            return pipeNameBase;
        });
        PlatformInformation = platformInformation;
	}

	public string GetPipeRoot()
    {
        if (!PlatformInformation.IsWindows) {
            return "/tmp/";
        }
        return @"\\.\pipe\";
    }

	public string GetPipeName(BrowserNamePortable browserName, int profileNumber, int accountNumber)
	{
		var str = browserName.ToString();
        var pipeRoot = GetPipeRoot();
		string pipeFullPath = $"{pipeRoot}{PipeNameBase}.{str}.{profileNumber}.{accountNumber}";
		// On Windows, "\\.\pipe\<base>.<browser>.1.2" comes back as "<base>.<browser>.1.2".
		return GetPipeNameFromPipePath(pipeFullPath);
	}

	public string GetPipeNameFromPipePath(string pipeFullPath)
	{
        if (PlatformInformation.IsWindows && pipeFullPath.StartsWith(@"\\.\pipe\"))
        {
            return pipeFullPath.Substring(@"\\.\pipe\".Length);
        }
		return pipeFullPath;
	}
}
