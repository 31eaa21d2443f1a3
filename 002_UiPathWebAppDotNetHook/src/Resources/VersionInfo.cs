using System.IO;

namespace UiPath.WebAppDotNetHook.Resources
{
    /// <summary>
    /// The product's version header, embedded in the assembly.
    /// </summary>
    internal static class VersionInfo
    {
        public static string Version
        {
            get
            {
                using (var stream = typeof(VersionInfo).Assembly.GetManifestResourceStream("UiPath.WebAppDotNetHook.Resources.version.h"))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
