namespace UiPath.Portable.Shared.Services.Contracts
{
    internal interface IEnvironmentProvider
    {
        /// <summary>
        /// Null when the variable is not set for this process.
        /// </summary>
        string GetEnvironmentVariableForCurrentProcess(string name);
    }
}
