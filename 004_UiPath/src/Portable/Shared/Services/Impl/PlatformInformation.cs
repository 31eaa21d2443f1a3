using System.Runtime.InteropServices;
using UiPath.Portable.Shared.Services.Contracts;

namespace UiPath.Portable.Shared.Services.Impl;

internal class PlatformInformation : IPlatformInformation
{
    /// <summary>
    /// Checked at run time on every read, not fixed at build time.
    /// </summary>
    public bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
}
