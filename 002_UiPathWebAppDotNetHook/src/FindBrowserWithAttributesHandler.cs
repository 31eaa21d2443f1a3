/*
 * Picks the Index-th embedded browser, counting only those whose attributes match the request, and
 * returns its id and window handle.
 */
using System.Threading.Tasks;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    internal static class FindBrowserWithAttributesHandler
    {
        public static async Task<RequestResult<FindFirstEmbeddedBrowserResponse>> Handle(FindFirstEmbeddedBrowserRequest findReq)
        {
            var allBrowsers = WebApp.Instance.FindAllBrowsersInApp();

            var currentIndex = 0;
            IBrowser targetBrowser = null;

            WebAppLogger.Info($"FindBrowserWithAttributesHandler: Testing {allBrowsers.Count} browsers.");

            var matchReq = new BrowserMatchesWithAttributesRequest(findReq.AttrMap);
            foreach (var browser in allBrowsers)
            {
                var info = await WebWidgetMatcher.CheckWebWidgetMatch(matchReq, browser);
                if (info.Status != RequestResultCode.Success || !info.IsMatch)
                {
                    continue;
                }
                // Counted before the comparison, so Index is 1-based: Index 1 takes the first
                // match, Index 3 the third, and Index 0 or below never selects a browser.
                currentIndex++;
                    
                if (currentIndex != findReq.Index)
                {
                    continue;
                }
                    
                targetBrowser = browser;
                break;
            }

            // Reached when fewer matches exist than Index, including when the app has no browsers.
            if (targetBrowser == null)
            {
                WebAppLogger.Info("FindBrowserWithAttributesHandler: no browser found with given attributes and index.");
                return Error();
            }
            
            var ret = new FindFirstEmbeddedBrowserResponse(
                RequestRetCode.Success, 
                targetBrowser.Id,
                targetBrowser.BrowserWindow.ToInt32());

            return new RequestResult<FindFirstEmbeddedBrowserResponse>(ret);
        }

        /// <summary>
        /// The not-found reply still carries RequestRetCode.Success and differs only by its empty
        /// id and zero window handle.
        /// </summary>
        private static RequestResult<FindFirstEmbeddedBrowserResponse> Error()
        {
            return new RequestResult<FindFirstEmbeddedBrowserResponse>(
                new FindFirstEmbeddedBrowserResponse(RequestRetCode.Success, "", 0));
        }
    }
}
