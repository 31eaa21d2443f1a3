// Stand-in for the page-side browser driver (UiPath.SharedResources.Browser): plain scripts that
// answer the web app hook's requests from the request and the page's DOM.
using System.IO;

namespace UiPath.SharedResources.Browser
{
    public static class BrowserDriverScripts
    {
        /// <summary>
        /// The driver script of that name (BrowserDriver_For_EmbeddedBrowser,
        /// BrowserDriver_Content_PageWorld).
        /// </summary>
        public static string GetScript(string name)
        {
            using (var stream = typeof(BrowserDriverScripts).Assembly.GetManifestResourceStream("BrowserDriver." + name + ".js"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public static class BrowserDriverRuntime
    {
        /// <summary>
        /// Helpers that run in the page before each driver script.
        /// </summary>
        public static string GetRuntimeContentScripts()
        {
            return BrowserDriverScripts.GetScript("BrowserDriver_Runtime");
        }
    }
}
