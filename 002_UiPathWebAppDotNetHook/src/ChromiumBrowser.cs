using System;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.WinForms;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// A ChromiumWebBrowser control of the app. The control's own members are touched on its UI
    /// thread; scripts go through the browser's own asynchronous call.
    /// </summary>
    internal class ChromiumBrowser : IBrowser
    {
        private readonly ChromiumWebBrowser _control;
        private string _title;

        public ChromiumBrowser(ChromiumWebBrowser control, string id)
        {
            _control = control;
            Id = id;
            BrowserWindow = WinFormsTools.OnUiThread(control, () => control.Handle);
            VisualElement = FrameworkToolsFactory.CreateVisualFromRaw(control);
            // The control reports its title only when it changes.
            control.TitleChanged += (sender, e) => _title = e.Title;
        }

        public string Id { get; }
        public IntPtr BrowserWindow { get; }
        public IVisual VisualElement { get; }
        public bool IsModeSingleFrame => true;

        public RequestResultCode IsLoading(out bool isLoading)
        {
            isLoading = WinFormsTools.OnUiThread(_control, () => _control.IsLoading);
            return RequestResultCode.Success;
        }

        public RequestResultCode GetTitle(out string title)
        {
            title = _title;
            return title != null ? RequestResultCode.Success : RequestResultCode.Fail;
        }

        public RequestResultCode GetURL(out string url)
        {
            url = WinFormsTools.OnUiThread(_control, () => _control.Address);
            return RequestResultCode.Success;
        }

        public bool IsActive()
        {
            return WinFormsTools.OnUiThread(_control, () => _control.Visible);
        }

        public bool SetFocus()
        {
            return WinFormsTools.OnUiThread(_control, () => _control.Focus());
        }

        public async Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeout = null)
        {
            JavascriptResponse response;
            try
            {
                // A zero timeout means no limit, as it does on the wire.
                response = await _control.EvaluateScriptAsync(script, timeout > TimeSpan.Zero ? timeout : null);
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
