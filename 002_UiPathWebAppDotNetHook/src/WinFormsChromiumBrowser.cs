using System;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.WinForms;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// A ChromiumWebBrowser control in a form of the app; its window is the control's own.
    /// </summary>
    internal class WinFormsChromiumBrowser : ChromiumBrowser
    {
        private readonly ChromiumWebBrowser _control;

        public WinFormsChromiumBrowser(ChromiumWebBrowser control, string id)
            : base(control, id)
        {
            _control = control;
            control.TitleChanged += OnTitleChanged;
        }

        /// <summary>
        /// Reading Handle creates the control's window if it does not have one yet.
        /// </summary>
        protected override IntPtr ControlWindow => _control.Handle;
        protected override bool ControlIsLoading => _control.IsLoading;
        protected override string ControlAddress => _control.Address;
        /// <summary>
        /// Visible is false when the control or any of its parents is hidden.
        /// </summary>
        protected override bool ControlIsVisible => _control.Visible;

        protected override T OnUiThread<T>(Func<T> get)
        {
            // Runs on the thread that created the control; Invoke blocks the caller until get
            // returns.
            return WinFormsTools.OnUiThread(_control, get);
        }

        protected override bool FocusControl()
        {
            return _control.Focus();
        }

        protected override Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout)
        {
            return _control.EvaluateScriptAsync(script, timeout);
        }
    }
}
