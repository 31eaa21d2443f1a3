namespace UiPath.Portable.Shared.Services.Contracts
{
    /// <summary>
    /// The platform check sits behind an interface, and PlatformInformation answers from the
    /// running OS.
    /// </summary>
    internal interface IPlatformInformation
    {
        bool IsWindows { get; }
    }
}
