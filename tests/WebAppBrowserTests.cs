using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UiPath.WebAppDotNetHook;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The host app: a shown form with two embedded browsers, on a UI thread of its own. The hook
    /// sees the browsers before the app loads its pages, so it hears their titles.
    /// </summary>
    public sealed class HostApp : IDisposable
    {
        private Form _form;
        public ChromiumWebBrowser Shop, Help;
        public readonly string ShopId, HelpId;

        public HostApp()
        {
            var shown = new ManualResetEventSlim();
            // WinForms needs an STA thread, and Application.Run blocks, so the form gets a thread
            // of its own. As a background thread it cannot keep the test process alive.
            var ui = new Thread(() =>
            {
                Shop = new ChromiumWebBrowser { Bounds = new Rectangle(0, 0, 400, 300) };
                Help = new ChromiumWebBrowser { Bounds = new Rectangle(400, 0, 400, 300) };
                _form = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(50, 60, 820, 340) };
                _form.Controls.AddRange(new Control[] { Shop, Help });
                _form.Shown += (sender, e) => shown.Set();
                Application.Run(_form);
            }) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The browsers must exist and be shown before the hook is asked for them.
            shown.Wait(TimeSpan.FromSeconds(30));

            // The rest of the class relies on the hook listing Shop before Help. Pages load only
            // after this call, so the hook hears their titles.
            var browsers = WebApp.Instance.FindAllBrowsersInApp();
            (ShopId, HelpId) = (browsers[0].Id, browsers[1].Id);
            Task.WaitAll(
                Shop.LoadHtml("<html><head><title>Shop - Cart</title></head><body>" +
                    "<button id='buy' data-price='42' style='left:10px;top:20px;width:80px;height:24px'>Buy</button><input id='q'/></body></html>",
                    "https://shop.example/cart"),
                Help.LoadHtml("<html><head><title>Help Center</title></head><body><a id='faq'>FAQ</a></body></html>", "https://help.example/faq"));
        }

        /// <summary>
        /// The envelope's result code and its data, parsed.
        /// </summary>
        public (int code, JObject data) Send(object request)
        {
            // The envelope carries its data as a JSON string. An empty string becomes null, as for
            // an unknown browser.
            var envelope = JObject.Parse(new RequestHandler().ProcessRawRequest(JsonConvert.SerializeObject(request)).GetAwaiter().GetResult());
            string data = (string)envelope["data"];
            return ((int)envelope["resultCode"], data == "" ? null : JObject.Parse(data));
        }

        /// <summary>
        /// Controls are read on their own UI thread, hence Invoke.
        /// </summary>
        public Rectangle ScreenRect(Control control) => (Rectangle)control.Invoke(new Func<Rectangle>(() => control.RectangleToScreen(control.ClientRectangle)));

        public void Dispose()
        {
            // Closing the form ends Application.Run, and with it the UI thread.
            _form.Invoke(new Action(_form.Close));
        }
    }

    public class WebAppBrowserTests : IClassFixture<HostApp>
    {
        private readonly HostApp _app;
        /// <summary>
        /// customId is itself JSON naming the page element by id.
        /// </summary>
        private static readonly string Buy = JsonConvert.SerializeObject(new { elementId = "buy" });

        public WebAppBrowserTests(HostApp app)
        {
            _app = app;
        }

        private static object Attr(string name, string value) => new System.Collections.Generic.Dictionary<string, object> { [name] = new { value } };

        [Fact]
        public void FindFirstEmbeddedBrowser_GivesTheNthMatch()
        {
            // index counts from 1: both pages match the wildcard, and index 2 gives Help. "Shop"
            // has no wildcard, so it misses "Shop - Cart". That gives an empty id and hwnd 0, not
            // an error.
            var second = _app.Send(new { id = 21, attrMap = Attr("url", "https://*.example/*"), index = 2 }).data;
            var none = _app.Send(new { id = 21, attrMap = Attr("title", "Shop"), index = 1 }).data;

            Assert.Equal(_app.HelpId, (string)second["browserId"]);
            Assert.Equal(_app.Help.Invoke(new Func<int>(() => _app.Help.Handle.ToInt32())), (int)second["hwnd"]);
            Assert.Equal(("", 0), ((string)none["browserId"], (int)none["hwnd"]));
        }

        [Fact]
        public void FindAllEmbeddedBrowsers_ListsMatchesWithScoreAndBoundsUpToMaxElements()
        {
            // The wildcard matches both browsers. maxElements caps the list, so a cap of 1 keeps
            // one even though "*" matches both.
            var all = (JArray)_app.Send(new { id = 22, attrMap = Attr("url", "https://*"), maxElements = 5 }).data["browsers"];
            var one = (JArray)_app.Send(new { id = 22, attrMap = Attr("title", "*"), maxElements = 1 }).data["browsers"];

            Assert.Equal(new[] { _app.ShopId, _app.HelpId }, all.Select(b => (string)b["browserId"]));
            Assert.Equal(1, (int)all[0]["matchingScore"]["count"]);
            Rectangle help = _app.ScreenRect(_app.Help);
            // Bounds are the control's client area on screen.
            Assert.Equal(new[] { help.Left, help.Top, help.Right, help.Bottom }, new[] { "left", "top", "right", "bottom" }.Select(k => (int)all[1]["bounds"][k]));
            Assert.Single(one);
        }

        [Fact]
        public void GetHtmlAttribute_ReadsTabNativelyAndElementsInThePage()
        {
            string Get(string attrName, string customId = "") =>
                (string)_app.Send(new { id = 10, browserId = _app.ShopId, attrName, customId }).data["value"];

            // title, URL and readystate are read from the tab itself. An attribute with a customId
            // is read from the element in the page.
            Assert.Equal(("Shop - Cart", "https://shop.example/cart", "1"), (Get("title"), Get("URL"), Get("readystate")));
            Assert.Equal("42", Get("data-price", Buy));
        }

        [Fact]
        public void GetHtmlRectangle_GivesTheRenderAreaOrTheElementOnScreen()
        {
            var tab = _app.Send(new { id = 11, browserId = _app.ShopId }).data;
            // The button's inline style (left 10, top 20, width 80, height 24) gives Left+10,
            // Top+20, Left+90 and Top+44 on screen.
            var buy = _app.Send(new { id = 11, browserId = _app.ShopId, customId = Buy, metadataFlags = 1 }).data;

            Rectangle shop = _app.ScreenRect(_app.Shop);
            Assert.Equal((shop.Left, shop.Top, shop.Right, shop.Bottom), ((int)tab["left"], (int)tab["top"], (int)tab["right"], (int)tab["bottom"]));
            Assert.Equal((shop.Left + 10, shop.Top + 20, shop.Left + 90, shop.Top + 44), ((int)buy["left"], (int)buy["top"], (int)buy["right"], (int)buy["bottom"]));
        }

        [Fact]
        public void IsBrowserTabActive_ForAShownBrowser()
        {
            Assert.Equal(0, (int)_app.Send(new { id = 13, browserId = _app.ShopId }).data["retCode"]);
        }

        [Fact]
        public void SetFocusedHtmlElement_FocusesTheBrowserAndThePageElement()
        {
            Assert.Equal(0, (int)_app.Send(new { id = 12, browserId = _app.HelpId }).data["retCode"]);
            Assert.Equal(0, (int)_app.Send(new { id = 12, browserId = _app.ShopId, customId = JsonConvert.SerializeObject(new { elementId = "q" }) }).data["retCode"]);
            // Reading document.activeElement back through a script request shows the page element
            // took the focus.
            Assert.Equal("q", (string)_app.Send(new { id = 15, browserId = _app.ShopId, javascriptCode = "document.activeElement.id" }).data["result"]);
        }

        [Fact]
        public void IsTabContentAccessible_WhenThePageRunsScripts()
        {
            var data = _app.Send(new { id = 14, browserId = _app.ShopId }).data;
            Assert.Equal((true, 0), ((bool)data["isSupported"], (int)data["retCode"]));
        }

        [Fact]
        public void InjectAndRunJs_RunsGoodCodeAndReportsCodeThatThrows()
        {
            var good = _app.Send(new { id = 15, browserId = _app.ShopId, javascriptCode = "document.getElementById('buy').textContent + 6 * 7" }).data;
            var bad = _app.Send(new { id = 15, browserId = _app.ShopId, javascriptCode = "throw new Error('boom')" }).data;

            Assert.Equal((0, "Buy42"), ((int)good["retCode"], (string)good["result"]));
            // Code that throws gives retCode 1, and the result is the code itself after "Malformed
            // JS code: ".
            Assert.Equal((1, "Malformed JS code: throw new Error('boom')"), ((int)bad["retCode"], (string)bad["result"]));
        }

        [Fact]
        public void OtherRequestIds_GoStraightToThePageDriver()
        {
            // Request ids the hook does not handle itself still get an answer, here from the page
            // driver.
            var match = _app.Send(new { id = 20, browserId = _app.HelpId, attrMap = Attr("title", "Help*"), title = "Help Center" }).data;
            Assert.True((bool)match["isMatch"]);
        }

        [Fact]
        public void UnknownBrowserId_CouldNotFindBrowser()
        {
            // An unknown browser id gives result code 4 and no data.
            Assert.Equal((4, (JObject)null), _app.Send(new { id = 10, browserId = "999", attrName = "title" }));
        }

        [Fact]
        public void FrameworkToolsFactory_GivesWinFormsToolsForABrowserWindow()
        {
            IBrowser shop = WebApp.Instance.FindAllBrowsersInApp().First(b => b.Id == _app.ShopId);
            IFrameworkTools tools = FrameworkToolsFactory.CreateTools(shop.BrowserWindow);
            Rectangle expected = _app.ScreenRect(_app.Shop);

            Assert.IsType<WinFormsTools>(tools);
            // WinFormsTools gives the control's screen rectangle as a WPF Rect.
            Assert.Equal(new System.Windows.Rect(expected.X, expected.Y, expected.Width, expected.Height), tools.GetElementPosition(shop.VisualElement));
            // A handle that belongs to no window here gives no tools.
            Assert.Null(FrameworkToolsFactory.CreateTools(new IntPtr(12345)));
        }
    }
}
