using System;
using System.Threading.Tasks;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// An embedded browser of the app, as the request handlers see it.
    /// </summary>
    internal interface IBrowser
    {
        string Id { get; }
        IntPtr BrowserWindow { get; }
        IVisual VisualElement { get; }

        /// <summary>
        /// True when scripts run in the main frame only.
        /// </summary>
        bool IsModeSingleFrame { get; }

        RequestResultCode IsLoading(out bool isLoading);
        RequestResultCode GetTitle(out string title);
        RequestResultCode GetURL(out string url);
        bool IsActive();
        bool SetFocus();

        /// <summary>
        /// Runs the script in the page; the result's data is the script's last value.
        /// </summary>
        Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeout = null);
    }
}
