/*
 * Adapts a strongly typed request handler to the untyped CallbackRequestWithBrowserBase interface.
 * Process parses the message's raw JSON into RequestType and bundles it with the browser and the
 * message into HandlerWithBrowserArgs. It then awaits the handler and widens the typed result to
 * RequestResult<BaseResponse>.
 */
using System;
using System.Threading.Tasks;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Read-only bundle handed to a handler, so the handler can use the typed Request and still
    /// pass the original InputMessage on, as GetHtmlAttributeHandler does.
    /// </summary>
    internal class HandlerWithBrowserArgs<RequestType> where RequestType : BaseRequest
    {
        public IBrowser Browser
        {
            get;
            private set;
        }

        public InputMessage InputMessage
        {
            get;
            private set;
        }

        public RequestType Request
        {
            get;
            private set;
        }

        public HandlerWithBrowserArgs(
            IBrowser browser,
            InputMessage input,
            RequestType request)
        {
            Browser = browser;
            InputMessage = input;
            Request = request;
        }
    }

    internal class CallbackRequestWithBrowser<RequestType, ResponseType> :
        CallbackRequestWithBrowserBase
        where RequestType : BaseRequest
        where ResponseType : BaseResponse
    {
        private readonly Func<HandlerWithBrowserArgs<RequestType>, Task<RequestResult<ResponseType>>> _handlerFunc;

        public CallbackRequestWithBrowser(Func<HandlerWithBrowserArgs<RequestType>, Task<RequestResult<ResponseType>>> handlerFunc)
        {
            _handlerFunc = handlerFunc;
        }

        /// <summary>
        /// A null RequestRaw parses as success with a null req, so the handler can receive a null
        /// Request; only a parse that throws yields InputErrorJsonParse.
        /// </summary>
        async Task<RequestResult<BaseResponse>> CallbackRequestWithBrowserBase.Process(IBrowser browser, InputMessage inputMessage)
        {
            if (!JsonTools.JObjectTo<RequestType>(inputMessage.RequestRaw, out var req))
            {
                return Error(RequestResultCode.InputErrorJsonParse, "could not parse input json: " + inputMessage.RequestRaw?.ToString());
            }

            var args = new HandlerWithBrowserArgs<RequestType>(browser, inputMessage, req);
            var result = await _handlerFunc(args);

            // Any non-null Data is reported as Success whatever Status the handler set; without
            // Data, only the status code is kept.
            return (result.Data != null)
                ? new RequestResult<BaseResponse>(result.Data)
                : new RequestResult<BaseResponse>(result.Status);
        }

        private static RequestResult<BaseResponse> Error(RequestResultCode code, string errorMsg)
        {
            WebAppLogger.Error("Returning " + code.ToString() + " because " + errorMsg);
            return new RequestResult<BaseResponse>(code);
        }
    }
}
