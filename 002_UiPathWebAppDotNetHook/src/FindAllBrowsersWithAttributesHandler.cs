/*
 * Collects the embedded browsers in the app whose attributes match the requested map. Each browser
 * is checked through WebWidgetMatcher's script, and matches without position data are skipped. The
 * rest are returned as search results with window handle, id, score and render bounds, up to
 * MaxElements.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UiPath.Code.Shared.AttributeDefines;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    internal static class FindAllBrowsersWithAttributesHandler
    {
        public static async Task<RequestResult<FindAllEmbeddedBrowsersResponse>> Handle(FindAllEmbeddedBrowsersRequest findReq)
        {
            var allBrowsers = WebApp.Instance.FindAllBrowsersInApp();

            List<EmbeddedBrowserSearchResult> resultBrowsers = new List<EmbeddedBrowserSearchResult>();

            // One request object serves every browser, and CheckWebWidgetMatch overwrites its
            // Title and Url for each browser before sending it.
            var matchReq = new BrowserMatchesWithAttributesRequest(findReq.AttrMap);
            foreach (var browser in allBrowsers)
            {
                var info = await WebWidgetMatcher.CheckWebWidgetMatch(matchReq, browser);
                if (info.Status != RequestResultCode.Success || !info.IsMatch)
                {
                    continue;
                }
                
                var posData = browser.GetBrowserPositionData();
                if (posData == null)
                {
                    WebAppLogger.Info(
                        "FindAllBrowsersWithAttributesHandler: Could not get position data for browser. Skipping.");
                    continue;
                }

                resultBrowsers.Add(BrowserAsWebAppSerializableSearchResult(browser, info.MatchingScore, posData));

                // Checked only after an add, so when anything matches the list holds at least one
                // entry even if MaxElements is zero or negative; with MaxElements 3 the loop stops
                // right after the third match.
                if (resultBrowsers.Count >= findReq.MaxElements)
                {
                    break;
                }
            }

            var ret = new FindAllEmbeddedBrowsersResponse(RequestRetCode.Success, resultBrowsers);

            return new RequestResult<FindAllEmbeddedBrowsersResponse>(ret);
        }

        private static EmbeddedBrowserSearchResult BrowserAsWebAppSerializableSearchResult(
            IBrowser browser,
            DoubleSummaryStatisticsData matchScore,
            BrowserPositionData posData)
        {
            var rect = posData.GetRenderRect();
            var boundsData = new ElementBounds(rect.Left, rect.Top, rect.Right, rect.Bottom); 

            return new EmbeddedBrowserSearchResult(
                browser.BrowserWindow.ToInt32(),
                browser.Id,
                matchScore,
                boundsData);
        }
    }
}
