/*
 * Reads an HTML attribute for a browser request. When the request targets the whole tab, title,
 * page title, URL and ready state come from the browser's native properties; otherwise the
 * attribute script runs in the browser. GetBrowserAttributeNoInjection is also used by
 * WebWidgetMatcher to fill Title and Url before matching.
 */
using System.Threading.Tasks;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Status and value of a native read: the status-only constructor leaves AttributeValue null,
    /// and the string constructor implies Success.
    /// </summary>
    internal class GetAttributeResult
    {
        public readonly RequestResultCode Status;
        public readonly string AttributeValue;

        public GetAttributeResult(RequestResultCode s)
            : this(s, null)
        { }
        
        public GetAttributeResult(string value)
            : this(RequestResultCode.Success, value)
        {
        }

        private GetAttributeResult(RequestResultCode s, string value)
        {
            Status = s;
            AttributeValue = value;
        }
    }
    
    internal static class GetHtmlAttributeHandler
    {
        public static async Task<RequestResult<GetAttributeResponse>> Handle(HandlerWithBrowserArgs<GetAttributeRequest> args)
        {
            // Certain properties (such as WebApp's .Title, .Url and maybe .ReadyState) are native,
            // and they don't require ExecuteScript – avoid ExecuteScript that may cause an infinite waiting loop
            // while the frame is reloading.
            if (RequestHandler.IsTargetingBrowserTab(args.Request))
            {
                WebAppLogger.Info($"GetHtmlAttributeHandler.Handle - getting attribute={args.Request.AttrName}");
                var result = GetBrowserAttributeNoInjection(args.Browser, args.Request.AttrName);
                // Any native failure, including an attribute name not handled natively, falls
                // through to the script path below.
                if (result.Status == RequestResultCode.Success)
                {
                    WebAppLogger.Info("GetHtmlAttributeHandler.Handle - got attribute without injection.");
                    return new RequestResult<GetAttributeResponse>(new GetAttributeResponse(result.AttributeValue));
                }
            }

            return await args.Browser.HandleTyped<GetAttributeResponse>(args.InputMessage);
        }

        public static GetAttributeResult GetBrowserAttributeNoInjection(IBrowser browser, string attrName)
        {
            // A failing IsLoading read ends the lookup, and its status is passed back unchanged.
            var status = browser.IsLoading(out var isLoading);
            if (status != RequestResultCode.Success)
            {
                WebAppLogger.Warning("GetHtmlAttributeHandler.GetBrowserAttributeNoInjection - could not get IsLoading property, skipping.");
                return new GetAttributeResult(status);
            }
            
            // Names are compared in lower case, so "PageTitle" and "URL" also match.
            attrName = attrName.ToLower();
            if (attrName == "pagetitle"
                || attrName == "title")
            {
                // Title is given only while the page is not loading and only when non-empty;
                // otherwise a title request falls past the url and readystate checks and ends as
                // Fail.
                if (!isLoading
                    && browser.GetTitle(out var title) == RequestResultCode.Success
                    && !string.IsNullOrEmpty(title))
                {
                    return new GetAttributeResult(title);
                }
            }

            if (attrName == "url")
            {
                if (!isLoading
                    && browser.GetURL(out var url) == RequestResultCode.Success
                    && !string.IsNullOrEmpty(url))
                {
                    return new GetAttributeResult(url);
                }
            }
            else if (attrName == "readystate")
            {
                // Ready state needs no page access: "0" while loading, "1" once loaded.
                return new GetAttributeResult(isLoading ? "0" : "1");
            }

            return new GetAttributeResult(RequestResultCode.Fail);
        }
	}
}
