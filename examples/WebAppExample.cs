using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using CefSharp.WinForms;
using MessagePipes;
using Newtonsoft.Json;
using UiPath.WebAppDotNetHook;

namespace Examples
{
    /// <summary>
    /// Plays a .NET app with two embedded browsers that the web app hook is loaded into, and the
    /// driver that sends the hook requests through its pipe.
    /// </summary>
    internal static class WebAppExample
    {
        /// <summary>
        /// The hook and MessagePipe.Call must use this same name to meet on one pipe.
        /// </summary>
        private const string Endpoint = "WebAppDotNetHook.example";

        /// <summary>
        /// Inline positions: #buy is at (10,20) with size 80x24, and #q is at (10,60) with size
        /// 120x20.
        /// </summary>
        private const string ShopPage = "<html><head><title>Shop - Cart</title></head><body>" +
            "<button id='buy' data-price='42' style='left:10px;top:20px;width:80px;height:24px'>Buy</button>" +
            "<input id='q' style='left:10px;top:60px;width:120px;height:20px'/></body></html>";
        private const string HelpPage = "<html><head><title>Help Center</title></head><body>" +
            "<a id='faq' href='/faq' style='left:5px;top:5px;width:50px;height:16px'>FAQ</a></body></html>";

        public static void Run()
        {
            // Shop fills x 0 to 400 and help fills x 400 to 800 inside an 820x340 form placed at
            // (100,100).
            var shop = new ChromiumWebBrowser { Bounds = new Rectangle(0, 0, 400, 300) };
            var help = new ChromiumWebBrowser { Bounds = new Rectangle(400, 0, 400, 300) };
            var form = new Form { Text = "Embedded browsers", StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 820, 340) };
            form.Controls.AddRange(new Control[] { shop, help });
            // Drive blocks, so it runs off the UI thread. The UI thread keeps pumping messages,
            // and the hook's Invoke calls onto it can complete instead of waiting forever.
            form.Shown += (sender, e) => Task.Run(() =>
            {
                try
                {
                    Drive(() => Task.WaitAll(shop.LoadHtml(ShopPage, "https://shop.example/cart"), help.LoadHtml(HelpPage, "https://help.example/faq")));
                }
                finally
                {
                    // The form closes even when Drive throws. BeginInvoke is used because this
                    // code is off the UI thread, and closing the form ends Application.Run.
                    form.BeginInvoke(new Action(form.Close));
                }
            });
            Application.Run(form);
        }

        private static void Drive(Action loadPages)
        {
            // The hook starts in this process with the example's pipe factory in place of the
            // default.
            WebAppHook.Start(Endpoint, new MessagePipeFactory());

            // These first four requests go out before any page is loaded.
            Send("Handshake", new { id = 1 });
            Send("SupportsReverseCommunication", new { id = 2 });
            Send("GetAllFrames_Embedded", new { id = 23 });
            Send("FindAllEmbeddedBrowsers, no attributes", new { id = 22, maxElements = 10 });

            Console.WriteLine("(the app loads its pages)");
            // Blocks until both LoadHtml tasks have completed.
            loadPages();

            // The response's "data" field is itself a JSON string, so it is parsed twice to reach
            // browserId. This throws when no browser matches.
            string shopId = (string)Newtonsoft.Json.Linq.JObject.Parse(
                (string)Newtonsoft.Json.Linq.JObject.Parse(Send("FindFirstEmbeddedBrowser title='Shop*'", new { id = 21, attrMap = new { title = new { value = "Shop*" } }, index = 1 }))["data"])["browserId"];
            Send("FindFirstEmbeddedBrowser title='Nothing'", new { id = 21, attrMap = new { title = new { value = "Nothing" } }, index = 1 });
            // Both page URLs fit this pattern, so index 2 asks for the second match.
            Send("FindFirstEmbeddedBrowser url='https://*.example/*' index 2", new { id = 21, attrMap = new { url = new { value = "https://*.example/*" } }, index = 2 });
            Send("FindAllEmbeddedBrowsers url='https://*.example/*'", new { id = 22, attrMap = new { url = new { value = "https://*.example/*" } }, maxElements = 10 });

            // customId is sent as a JSON string inside the request, not as a nested object.
            string buy = JsonConvert.SerializeObject(new { elementId = "buy" });
            string query = JsonConvert.SerializeObject(new { elementId = "q" });
            Send("GetHtmlAttribute title", new { id = 10, browserId = shopId, attrName = "title" });
            Send("GetHtmlAttribute url", new { id = 10, browserId = shopId, attrName = "url" });
            Send("GetHtmlAttribute readystate", new { id = 10, browserId = shopId, attrName = "readystate" });
            Send("GetHtmlAttribute data-price of #buy", new { id = 10, browserId = shopId, attrName = "data-price", customId = buy });
            Send("GetHtmlRectangle of the tab", new { id = 11, browserId = shopId });
            Send("GetHtmlRectangle of #buy", new { id = 11, browserId = shopId, customId = buy, metadataFlags = 1 });
            Send("IsBrowserTabActive", new { id = 13, browserId = shopId });
            Send("SetFocusedHtmlElement of the tab", new { id = 12, browserId = shopId });
            Send("SetFocusedHtmlElement of #q", new { id = 12, browserId = shopId, customId = query });
            Send("IsTabContentAccessible", new { id = 14, browserId = shopId });
            // With #buy reading "Buy", this evaluates to "Buy for 42".
            Send("InjectAndRunJs good code", new { id = 15, browserId = shopId, javascriptCode = "document.getElementById('buy').textContent + ' for ' + 6 * 7" });
            Send("InjectAndRunJs code that throws", new { id = 15, browserId = shopId, javascriptCode = "throw new Error('boom')" });
            Send("BrowserMatchesWithAttributes sent as a request", new { id = 20, browserId = shopId, attrMap = new { title = new { value = "*" } }, title = "Shop - Cart" });
            Send("text that isn't JSON", "this is not json");
            // No browser has the id "999".
            Send("GetHtmlAttribute with an unknown browser id", new { id = 10, browserId = "999", attrName = "title" });
        }

        private static string Send(string what, object request)
        {
            // A string is sent unchanged, which is how text that is not JSON reaches the hook; any
            // other object is serialized.
            string json = request as string ?? JsonConvert.SerializeObject(request);
            string response = MessagePipe.Call(Endpoint, json);
            Console.WriteLine($"{what}\n  request:  {json}\n  response: {response}");
            return response;
        }
    }
}
