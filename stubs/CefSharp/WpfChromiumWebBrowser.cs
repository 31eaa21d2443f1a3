// Stand-in for the CefSharp embedded browser control for WPF (CefSharp.Wpf.ChromiumWebBrowser):
// a WPF control that renders nothing, over the same page code as the Windows Forms stand-in.
// WPF does not run here (Mono has none): this compiles against the reference assemblies only.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control
    {
        private readonly ChromiumPage _page;

        public ChromiumWebBrowser()
        {
            _page = new ChromiumPage(title => TitleChanged?.Invoke(this, new TitleChangedEventArgs(title)));
        }

        public string Address => _page.Address;
        public bool IsLoading => _page.IsLoading;

        public event EventHandler<TitleChangedEventArgs> TitleChanged;

        public Task LoadHtml(string html, string url) => _page.LoadHtml(html, url);

        public Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout = null) => _page.EvaluateScriptAsync(script, timeout);
    }
}
