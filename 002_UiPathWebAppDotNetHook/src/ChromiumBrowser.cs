using System;
using System.Threading.Tasks;
using CefSharp;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// A ChromiumWebBrowser control of the app, of either UI framework. The control's own members
    /// are touched on its UI thread; scripts go through the browser's own asynchronous call.
    /// </summary>
    internal abstract class ChromiumBrowser : IBrowser
    {
        private string _title;

        protected ChromiumBrowser(object control, string id)
        {
            Id = id;
            VisualElement = FrameworkToolsFactory.CreateVisualFromRaw(control);
        }

        public string Id { get; }

        /// <summary>
        /// Read each time: the window that holds the control can come after the control is found.
        /// </summary>
        public IntPtr BrowserWindow => OnUiThread(() => ControlWindow);
        public IVisual VisualElement { get; }
        public bool IsModeSingleFrame => true;

        protected abstract IntPtr ControlWindow { get; }
        protected abstract bool ControlIsLoading { get; }
        protected abstract string ControlAddress { get; }
        protected abstract bool ControlIsVisible { get; }

        /// <summary>
        /// Runs get on the thread that owns the control.
        /// </summary>
        protected abstract T OnUiThread<T>(Func<T> get);

        protected abstract bool FocusControl();

        protected abstract Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout);

        /// <summary>
        /// The control reports its title only when it changes.
        /// </summary>
        protected void OnTitleChanged(object sender, TitleChangedEventArgs e)
        {
            _title = e.Title;
        }

        public RequestResultCode IsLoading(out bool isLoading)
        {
            isLoading = OnUiThread(() => ControlIsLoading);
            return RequestResultCode.Success;
        }

        public RequestResultCode GetTitle(out string title)
        {
            title = _title;
            return title != null ? RequestResultCode.Success : RequestResultCode.Fail;
        }

        public RequestResultCode GetURL(out string url)
        {
            url = OnUiThread(() => ControlAddress);
            return RequestResultCode.Success;
        }

        public bool IsActive()
        {
            return OnUiThread(() => ControlIsVisible);
        }

        public bool SetFocus()
        {
            return OnUiThread(FocusControl);
        }

        public async Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeout = null)
        {
            JavascriptResponse response;
            try
            {
                // A zero timeout means no limit, as it does on the wire.
                response = await EvaluateScriptAsync(script, timeout > TimeSpan.Zero ? timeout : null);
            }
            catch (TaskCanceledException)
            {
                WebAppLogger.Error($"ExecuteScript timed out in browser {Id}");
                return new RequestResultRaw(RequestResultCode.ScriptEvalTimeout);
            }

            if (!response.Success)
            {
                WebAppLogger.Error($"ExecuteScript failed in browser {Id}: {response.Message}");
                return new RequestResultRaw(RequestResultCode.ScriptEvalFailed, response.Message);
            }
            return new RequestResultRaw(RequestResultCode.Success, response.Result);
        }
    }
}
