using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using CefSharp.WinForms;
using UiPath.ManagedDotNetHook;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// The app the hook is loaded into: finds its embedded browsers in the open forms and, when
    /// WPF is loaded, in the windows of the WPF application, and gives each a stable id.
    /// </summary>
    internal class WebApp
    {
        public static WebApp Instance { get; } = new WebApp();

        private readonly object _sync = new object();
        private readonly ConditionalWeakTable<object, IBrowser> _browsers = new ConditionalWeakTable<object, IBrowser>();
        private ObjectID _nextId = new ObjectID(1);

        public List<IBrowser> FindAllBrowsersInApp()
        {
            var result = new List<IBrowser>();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                foreach (ChromiumWebBrowser control in WinFormsTools.OnUiThread(form, () => FindControls<ChromiumWebBrowser>(form, parent => ((Control)parent).Controls)))
                {
                    result.Add(GetOrCreate(control, id => new WinFormsChromiumBrowser(control, id)));
                }
            }
            if (CSharpTools.CurrentDomainContainsAssemblies(new[] { FrameworkToolsFactory.WpfAssemblyName })[0])
            {
                result.AddRange(FindAllWpfBrowsers());
            }
            return result;
        }

        public bool FindBrowserFromId(string id, out IBrowser browser)
        {
            browser = (id == null) ? null : FindAllBrowsersInApp().FirstOrDefault(b => b.Id == id);
            return browser != null;
        }

        /// <summary>
        /// The browsers in the windows of the WPF application, each window walked on its
        /// Dispatcher. Kept in a method of its own so that WPF types are touched only when WPF is
        /// loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<IBrowser> FindAllWpfBrowsers()
        {
            var result = new List<IBrowser>();
            System.Windows.Application application = System.Windows.Application.Current;
            if (application == null)
            {
                return result;
            }
            foreach (System.Windows.Window window in application.Dispatcher.Invoke(() => application.Windows.Cast<System.Windows.Window>().ToList()))
            {
                var controls = window.Dispatcher.Invoke(() => FindControls<CefSharp.Wpf.ChromiumWebBrowser>(window,
                    parent => parent is System.Windows.DependencyObject element ? System.Windows.LogicalTreeHelper.GetChildren(element) : Enumerable.Empty<object>()));
                foreach (CefSharp.Wpf.ChromiumWebBrowser control in controls)
                {
                    result.Add(GetOrCreate(control, id => new WpfChromiumBrowser(control, id)));
                }
            }
            return result;
        }

        private IBrowser GetOrCreate(object control, Func<string, IBrowser> create)
        {
            lock (_sync)
            {
                if (!_browsers.TryGetValue(control, out IBrowser browser))
                {
                    browser = create((_nextId++).ToString());
                    _browsers.Add(control, browser);
                }
                return browser;
            }
        }

        private static List<T> FindControls<T>(object parent, Func<object, IEnumerable> childrenOf)
        {
            var found = new List<T>();
            foreach (object child in childrenOf(parent))
            {
                if (child is T control)
                {
                    found.Add(control);
                }
                found.AddRange(FindControls<T>(child, childrenOf));
            }
            return found;
        }
    }
}
