/*
 * Dispatches raw JSON requests from the native side and serializes each result into
 * `EmbeddedBrowserResponse` JSON. A fixed table maps message ids to callback wrappers. Some
 * wrappers need no browser; the others receive the browser found by id through `WebApp.Instance`.
 * Ids missing from the table go to the browser's generic `Handle`, which sets up the driver script
 * and forwards the message. Failures at any stage come back as JSON carrying a `RequestResultCode`
 * rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json.Linq;
using UiPath.Code.Shared;
using UiPath.Code.Shared.BrowserNative;
using UiPath.WebAppDotNetHook.Resources;
using UiPath.Code.Shared.BrowserRequests;
using System.Threading.Tasks;
using UiPath.ManagedDotNetHook;

namespace UiPath.WebAppDotNetHook
{
    class RequestHandler
    {
        /// <summary>
        /// Filled once by the constructor. An id with no entry falls through to default handling.
        /// </summary>
        private Dictionary<ENativeMessage, IRequest> _requestInfos;

        public RequestHandler()
        {
            // The attribute and browser-search entries use external static handlers; the other
            // entries use methods of this class.
            _requestInfos = new Dictionary<ENativeMessage, IRequest>
            {
                {ENativeMessage.GetHtmlAttribute,           new CallbackRequestWithBrowser<GetAttributeRequest, GetAttributeResponse>(GetHtmlAttributeHandler.Handle)},
                {ENativeMessage.GetHtmlRectangle,           new CallbackRequestWithBrowser<GetRectangleRequest, GetRectangleResponse>(OnGetHtmlRectangle)},
                {ENativeMessage.IsBrowserTabActive,         new CallbackRequestWithBrowser<IsBrowserTabActiveRequest, IsBrowserTabActiveResponse>(OnIsBrowserTabActive)},
                {ENativeMessage.FindFirstEmbeddedBrowser,   new CallbackRequest<FindFirstEmbeddedBrowserRequest, FindFirstEmbeddedBrowserResponse>(FindBrowserWithAttributesHandler.Handle)},
                {ENativeMessage.FindAllEmbeddedBrowsers,    new CallbackRequest<FindAllEmbeddedBrowsersRequest, FindAllEmbeddedBrowsersResponse>(FindAllBrowsersWithAttributesHandler.Handle)},
                {ENativeMessage.SetFocusedHtmlElement,      new CallbackRequestWithBrowser<SetFocusRequest, SetFocusResponse>(OnSetFocusedHtmlElement)},
                {ENativeMessage.Handshake,                  new CallbackRequest<HandshakeRequest, HandshakeResponse>(OnHandshake) },
                {ENativeMessage.IsTabContentAccessible,     new CallbackRequestWithBrowser<IsTabContentAccessibleRequest, IsTabContentAccessibleResponse>(OnIsTabContentAccessible)},
                {ENativeMessage.InjectAndRunJs,             new CallbackRequestWithBrowser<InjectAndRunJsRequest, InjectAndRunJsResponse>(OnInjectAndRunJs)},
                {ENativeMessage.SupportsReverseCommunication, new CallbackRequest<SupportsReverseCommunicationRequest, SupportsReverseCommunicationResponse>(OnSupportsReverseCommunication)},
                {ENativeMessage.GetAllFrames_Embedded,      new CallbackRequest<GetAllFrames_Embedded_Request, GetAllFrames_Embedded_Response>(OnGetAllFrames) }
            };
        }

        public async Task<string> ProcessRawRequest(string request)
        {
            // Null means the raw text could not be turned into a message.
            InputMessage inputMessage = InputMessage.CreateFrom(request);
            if(inputMessage == null)
            {
                WebAppLogger.Error("ProcessRawRequest failed - could not extract data from message.");
                return ErrorJson(RequestResultCode.InputErrorJsonParse);
            }

            ENativeMessage inputId = inputMessage.BaseView.Id;
            WebAppLogger.Info($"ProcessRawRequest - processing request {inputId}");

            // On a miss, `requestInfo` stays null, which later selects the generic path.
            _requestInfos.TryGetValue(inputId, out IRequest requestInfo);

            // First check if the request info is a callback request that doesn't need the browser to be found since it creates its own instances
            CallbackRequestBase callbackRequest = requestInfo as CallbackRequestBase;
            // Browser-less callbacks are checked before the browser lookup, so they work even when
            // no browser matches the message's browser id.
            if (callbackRequest != null)
            {
                var result = await callbackRequest.Process(inputMessage);
                return ResultToJson(result);
            }

            // Next handle requests targetting a specific browser
            WebApp.Instance.FindBrowserFromId(inputMessage.EmbeddedView.BrowserId, out IBrowser browser);
            // Both browser-bound callbacks and the generic path need this browser.
            if (browser == null)
            {
                WebAppLogger.Error("ProcessRawRequest failed - browser with id=" + inputMessage.EmbeddedView.BrowserId + " not found.");
                return ErrorJson(RequestResultCode.CouldNotFindBrowser);
            }

            // Check if the request info is a callback request that needs a valid browser
            CallbackRequestWithBrowserBase callbackRequestWithBrowser = requestInfo as CallbackRequestWithBrowserBase;
            if (callbackRequestWithBrowser != null)
            {
                var result = await callbackRequestWithBrowser.Process(browser, inputMessage);
                return ResultToJson(result);
            }

            // Otherwise handle it using the default Handle
            if (requestInfo == null)
            {
                // Only ids with no table entry get here; the whole message goes to the injected
                // driver.
                var result = await browser.Handle(inputMessage);
                return RawResultToJson(result);
            }

            // Reached only for a table entry that is neither callback kind.
            return ErrorJson(RequestResultCode.InputErrorMessageIdNotImplemented);
        }

        public Task<RequestResult<IsBrowserTabActiveResponse>> OnIsBrowserTabActive(HandlerWithBrowserArgs<IsBrowserTabActiveRequest> args)
        {
            // The request itself always succeeds; whether the tab is active is reported only
            // through the response's ret code.
            var response = new IsBrowserTabActiveResponse(args.Browser.IsActive() ? RequestRetCode.Success : RequestRetCode.Fail);
            return Task.FromResult(new RequestResult<IsBrowserTabActiveResponse>(response));
        }

        public async Task<RequestResult<IsTabContentAccessibleResponse>> OnIsTabContentAccessible(HandlerWithBrowserArgs<IsTabContentAccessibleRequest> args)
        {
            // We are relying on the fact that ExecuteScript will return error if it fails to retrieve page window
            var scriptResult = await args.Browser.ExecuteScript(string.Empty);
            // The empty script is a probe: its status alone decides accessibility.
            var isAccessible = scriptResult.Status == RequestResultCode.Success ? RequestRetCode.Success : RequestRetCode.Fail;
            var response = new IsTabContentAccessibleResponse(true, isAccessible);

            return new RequestResult<IsTabContentAccessibleResponse>(response);
        }

        public Task<RequestResult<HandshakeResponse>> OnHandshake(HandshakeRequest request)
        {
            // This handles the communication ready handshake from the extension
            return Task.FromResult(new RequestResult<HandshakeResponse>(new HandshakeResponse(RequestRetCode.Success)));
        }

        public async Task<RequestResult<SetFocusResponse>> OnSetFocusedHtmlElement(HandlerWithBrowserArgs<SetFocusRequest> args)
        {
            // Focus is always given to the browser control first. Its result is only logged and
            // does not affect the response.
            bool result = args.Browser.SetFocus();
            WebAppLogger.Info($"OnSetFocusedHtmlElement - setting focus to the browser result={result}");

            if (IsTargetingWebCtrl(args.Request) == false)
            {
                // We don't know how to handle set focus for browser tab elements, always return success
                return new RequestResult<SetFocusResponse>(new SetFocusResponse(RequestRetCode.Success));
            }
            else
            {
                // Also set the element focus from browser
                return await args.Browser.HandleTyped<SetFocusResponse>(args.InputMessage);
            }
        }

        /// <summary>
        /// Element targets go through the driver. For tab targets the browser's render area is
        /// returned, converted from the `GetBrowserPositionData` origin, offset and size.
        /// </summary>
        public async Task<RequestResult<GetRectangleResponse>> OnGetHtmlRectangle(HandlerWithBrowserArgs<GetRectangleRequest> args)
        {
            if (IsTargetingWebCtrl(args.Request))
            {
                //web target knows how to handle the rectangle, let them try and see first, because we might be inside an iframe
                return await args.Browser.HandleTyped<GetRectangleResponse>(args.InputMessage);
            }
            else
            {
                //we don't know how to get the rectangle for the tab, send the browser's rendering area instead
                var positionData = args.Browser.GetBrowserPositionData();
                if (positionData == null)
                {
                    WebAppLogger.Error("OnGetHtmlRectangle for widget - could not get browser position data");
                    return new RequestResult<GetRectangleResponse>(RequestResultCode.ScriptBrowserPositionDataFailed);
                }

                Rectangle rRender = positionData.GetRenderRect();
                return new RequestResult<GetRectangleResponse>(new GetRectangleResponse(rRender.Left, rRender.Right, rRender.Bottom, rRender.Top, 1, RequestRetCode.Success));
            }
        }

        public async Task<RequestResult<InjectAndRunJsResponse>> OnInjectAndRunJs(HandlerWithBrowserArgs<InjectAndRunJsRequest> args)
        {
            var result = await args.Browser.ExecuteScript(args.Request.JavascriptCode);
            // A failed injection is still returned as a successful result, with 1 and the error
            // message in the response body.
            if (result.Status != RequestResultCode.Success)
            {
                string errorMessage = "Malformed JS code: " + args.Request.JavascriptCode;
                var response = new InjectAndRunJsResponse(1, errorMessage);
                return new RequestResult<InjectAndRunJsResponse>(response);
            }

            // The injected code has already run; the request is then sent through the driver for
            // the typed response.
            return await args.Browser.HandleTyped<InjectAndRunJsResponse>(args.InputMessage);
        }

        public Task<RequestResult<SupportsReverseCommunicationResponse>> OnSupportsReverseCommunication(SupportsReverseCommunicationRequest request)
        {
            // Always reports `Fail`, which means reverse communication is declared unsupported.
            return Task.FromResult(new RequestResult<SupportsReverseCommunicationResponse>(new SupportsReverseCommunicationResponse(RequestRetCode.Fail)));
        }

        public Task<RequestResult<GetAllFrames_Embedded_Response>> OnGetAllFrames(GetAllFrames_Embedded_Request request)
        {
            // Always a list holding the single value 0.
            return Task.FromResult(new RequestResult<GetAllFrames_Embedded_Response>(new GetAllFrames_Embedded_Response(new List<double>{0})));
        }

        public static bool IsTargetingBrowserTab(BaseRequest request)
        {
            return !IsTargetingWebCtrl(request);
        }

        /// <summary>
        /// True only when `CustomId` is non-empty, parses as `HtmlElementIdData` and has a
        /// non-empty `ElementId`. For example, "" gives false, unparseable text gives false, and an
        /// empty `ElementId` gives false.
        /// </summary>
        public static bool IsTargetingWebCtrl(BaseRequest request)
        {
            if(request.CustomId.Length == 0)
                return false;

            if (!JsonTools.JsonTo(request.CustomId, out HtmlElementIdData hedata))
                return false;

            return hedata.ElementId.Length != 0;
        }

        /// <summary>
        /// Logged at info level, not error, before the code is wrapped with null data.
        /// </summary>
        private string ErrorJson(RequestResultCode code)
        {
            WebAppLogger.Info("ProcessRawRequest - error json returned with code " + code.ToString());
            return RawResultToJson(new RequestResultRaw(code));
        }

        public string ResultToJson<ResponseType>(RequestResult<ResponseType> result) where ResponseType : BaseResponse
        {
            return ToEmbeddedBrowserResponseJson(result.Status, result.Data);
        }

        public string RawResultToJson(RequestResultRaw rawResult)
        {
            return ToEmbeddedBrowserResponseJson(rawResult.Status, rawResult.Data);
        }

        /// <summary>
        /// String data is taken to be JSON already and is embedded verbatim. Any other value, null
        /// included, is serialized first. The result code is stored as an int.
        /// </summary>
        public string ToEmbeddedBrowserResponseJson(RequestResultCode resultCode, object resultData)
        {
            string embeddedData;
            if (resultData is string)
            {
                // conversion expects double quotes escaped but our string is a json already
                embeddedData = resultData as string;
            }
            else
            {
                if (JsonTools.ObjectToJson(resultData, out embeddedData) == false)
                {
                    WebAppLogger.Error("JsonTools.ObjectToJson failed - script result could not be converted to json.");
                    // An empty string is returned when serialization fails, instead of an error
                    // JSON.
                    return string.Empty;
                }
            }

            //FromShellToBrowser
            string fromShellToBrowserJson;
            if (JsonTools.ObjectToJson(new EmbeddedBrowserResponse((int)resultCode, embeddedData), out fromShellToBrowserJson) == false)
            {
                WebAppLogger.Error("RawResultToJson failed - script result could not be converted to json.");
                // Same empty-string convention if the outer envelope cannot be serialized.
                return string.Empty;
            }

            return fromShellToBrowserJson;
        }



    }
}
