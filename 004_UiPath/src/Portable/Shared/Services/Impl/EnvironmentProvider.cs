using System;
using UiPath.Portable.Shared.Services.Contracts;

namespace UiPath.Portable.Shared.Services.Impl;

internal class EnvironmentProvider : IEnvironmentProvider
{
    public string GetEnvironmentVariableForCurrentProcess(string name)
    {
        // Process scope only, so user or machine values set after the process started are not
        // seen.
        return Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Process);
    }
}
