using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using CefSharp;
using CefSharp.Wpf;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// A ChromiumWebBrowser control in a window of a WPF app, touched on its Dispatcher; its
    /// window is the one that holds it (its HwndSource).
    /// </summary>
    internal class WpfChromiumBrowser : ChromiumBrowser
    {
        private readonly ChromiumWebBrowser _control;

        public WpfChromiumBrowser(ChromiumWebBrowser control, string id)
            : base(control, id)
        {
            _control = control;
            control.TitleChanged += OnTitleChanged;
        }

        protected override IntPtr ControlWindow => (PresentationSource.FromVisual(_control) as HwndSource)?.Handle ?? IntPtr.Zero;
        protected override bool ControlIsLoading => _control.IsLoading;
        protected override string ControlAddress => _control.Address;
        protected override bool ControlIsVisible => _control.IsVisible;

        protected override T OnUiThread<T>(Func<T> get)
        {
            return _control.Dispatcher.Invoke(get);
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
