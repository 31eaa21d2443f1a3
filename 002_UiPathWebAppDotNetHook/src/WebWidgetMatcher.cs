/*
 * Decides whether an embedded browser matches a selector's attribute map. A null or empty map
 * matches at once with a fixed score. Otherwise the browser's native title and URL are placed on
 * the request, which is serialized and run as a script in that browser, and the reply supplies the
 * match flag and score.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UiPath.Code.Shared.AttributeDefines;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    internal static class WebWidgetMatcher
    {
        /// <summary>
        /// Fixed score returned when there are no attributes to compare.
        /// </summary>
        private static readonly DoubleSummaryStatisticsData NoAttributesMatchingScore = new DoubleSummaryStatisticsData(1d, 1u, 1d, 1d, 1d);
        
        public struct MatchInfo
        {
            public readonly RequestResultCode Status;
            public readonly bool IsMatch;
            public readonly DoubleSummaryStatisticsData MatchingScore;

            public MatchInfo(
                RequestResultCode status,
                bool isMatch,
                DoubleSummaryStatisticsData matchingScore)
            {
                Status = status;
                IsMatch = isMatch;
                MatchingScore = matchingScore;
            }
        }
        
        public static async Task<MatchInfo> CheckWebWidgetMatch(
            BrowserMatchesWithAttributesRequest request,
            IBrowser widget)
        {
            if (request.AttrMap == null || request.AttrMap.Count == 0)
            {
                return new MatchInfo(RequestResultCode.Success, true, NoAttributesMatchingScore);
            }

            // This changes the caller's request, so a request shared across browsers is
            // overwritten for each one; an attribute that is absent or unreadable sets null.
            request.Title = GetWidgetAttributeForMatching(request.AttrMap, widget, "title");
            request.Url   = GetWidgetAttributeForMatching(request.AttrMap, widget, "url");
            JsonTools.ObjectToJson(request, out var jsonRequest);

            // request.Timeout is taken as milliseconds for the script call.
            var timeout = System.TimeSpan.FromMilliseconds(request.Timeout);
            var result = await widget.HandleTyped<BrowserMatchesWithAttributesResponse>(new BaseScriptInputs(jsonRequest, timeout));
            if (result.Status == RequestResultCode.Success && result.Data != null)
            {
                return new MatchInfo(RequestResultCode.Success, result.Data.IsMatch, result.Data.MatchingScore);
            }

            // A failed script call or an empty reply counts as a non-match, not an error: every
            // return here reports Success, and this one carries a null score.
            return new MatchInfo(RequestResultCode.Success, false, null);
        }

        private static string GetWidgetAttributeForMatching(
            IReadOnlyDictionary<string, SelectorAttrValue> attrMap,
            IBrowser widget,
            string attrName)
        {
            // The convention is to only send html attributes used by the selector to the script.
            if (!attrMap.ContainsKey(attrName))
            {
                return null;
            }

            // WebApp attribute matching needs special handling
            var getAttrResp = GetHtmlAttributeHandler.GetBrowserAttributeNoInjection(widget, attrName);
            if (getAttrResp.Status != RequestResultCode.Success)
            {
                return null;
            }

            // This will return null in case a WebApp attribute could not be matched.
            return getAttrResp.AttributeValue;
        }

    }
}
