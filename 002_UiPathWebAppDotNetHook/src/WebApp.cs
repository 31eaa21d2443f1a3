using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CefSharp.WinForms;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// The app the hook is loaded into: finds its embedded browsers in the open forms and gives
    /// each a stable id.
    /// </summary>
    internal class WebApp
    {
        public static WebApp Instance { get; } = new WebApp();

        private readonly object _sync = new object();
        private readonly ConditionalWeakTable<ChromiumWebBrowser, IBrowser> _browsers = new ConditionalWeakTable<ChromiumWebBrowser, IBrowser>();
        private ObjectID _nextId = new ObjectID(1);

        public List<IBrowser> FindAllBrowsersInApp()
        {
            var result = new List<IBrowser>();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                result.AddRange(WinFormsTools.OnUiThread(form, () => FindControls(form)).Select(GetOrCreate));
            }
            return result;
        }

        public bool FindBrowserFromId(string id, out IBrowser browser)
        {
            browser = (id == null) ? null : FindAllBrowsersInApp().FirstOrDefault(b => b.Id == id);
            return browser != null;
        }

        private IBrowser GetOrCreate(ChromiumWebBrowser control)
        {
            lock (_sync)
            {
                if (!_browsers.TryGetValue(control, out IBrowser browser))
                {
                    browser = new ChromiumBrowser(control, (_nextId++).ToString());
                    _browsers.Add(control, browser);
                }
                return browser;
            }
        }

        private static List<ChromiumWebBrowser> FindControls(Control parent)
        {
            var found = new List<ChromiumWebBrowser>();
            foreach (Control child in parent.Controls)
            {
                if (child is ChromiumWebBrowser browser)
                {
                    found.Add(browser);
                }
                found.AddRange(FindControls(child));
            }
            return found;
        }
    }
}
