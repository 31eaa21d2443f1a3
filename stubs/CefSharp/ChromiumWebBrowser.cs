// Stand-in for the CefSharp embedded browser control (CefSharp.WinForms.ChromiumWebBrowser) that
// the web app hook finds in the host app. The Chromium runtime isn't here: the control renders
// nothing; it parses the page it is given with AngleSharp and runs scripts in it with
// AngleSharp.Js. Its page code (ChromiumPage) is shared with the WPF control's stand-in.
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Js;

namespace CefSharp
{
    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class TitleChangedEventArgs : EventArgs
    {
        public TitleChangedEventArgs(string title)
        {
            Title = title;
        }

        public string Title { get; }
    }

    /// <summary>
    /// The page of a browser control: its document, address and loading state, and the scripts
    /// run in it.
    /// </summary>
    internal class ChromiumPage
    {
        private readonly object _sync = new object();
        private readonly Action<string> _titleChanged;
        private IDocument _document;

        public ChromiumPage(Action<string> titleChanged)
        {
            _titleChanged = titleChanged;
        }

        public string Address { get; private set; }
        public bool IsLoading { get; private set; }

        /// <summary>
        /// Shows the page as if it came from url; the task ends when the page has loaded.
        /// </summary>
        public Task LoadHtml(string html, string url)
        {
            Address = url;
            IsLoading = true;
            return Task.Run(async () =>
            {
                var context = BrowsingContext.New(Configuration.Default.WithJs());
                IDocument document = await context.OpenAsync(r => r.Content(html).Address(url));
                lock (_sync)
                {
                    _document = document;
                }
                IsLoading = false;
                _titleChanged(document.Title);
            });
        }

        /// <summary>
        /// Runs the script in the page and answers its last value; a script error is an
        /// unsuccessful response, a run past the timeout a cancelled task.
        /// </summary>
        public async Task<JavascriptResponse> EvaluateScriptAsync(string script, TimeSpan? timeout)
        {
            Task<JavascriptResponse> run = Task.Run(() => Evaluate(script));
            if (timeout.HasValue && await Task.WhenAny(run, Task.Delay(timeout.Value)) != run)
            {
                throw new TaskCanceledException("script evaluation timed out");
            }
            return await run;
        }

        private JavascriptResponse Evaluate(string script)
        {
            lock (_sync)
            {
                if (_document == null)
                {
                    return new JavascriptResponse { Success = false, Message = "no page is loaded" };
                }
                try
                {
                    object result = _document.ExecuteScript(script);
                    return new JavascriptResponse { Success = true, Result = result is Jint.Native.JsValue value ? value.ToObject() : result };
                }
                catch (Exception e)
                {
                    return new JavascriptResponse { Success = false, Message = e.Message };
                }
            }
        }
    }
}

namespace CefSharp.WinForms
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
