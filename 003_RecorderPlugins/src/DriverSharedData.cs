namespace Recorder.Plugins
{
    /// <summary>
    /// Store keys shared with other recorder plugins.
    /// </summary>
    public static class DriverSharedData
    {
        /// <summary>
        /// The key of the LL Recorder store variable that points to the URL of the browser window
        /// that triggered the last event.
        /// </summary>
        public static string BrowserUrlStoreKey => "BrowserUrl";
    }
}
