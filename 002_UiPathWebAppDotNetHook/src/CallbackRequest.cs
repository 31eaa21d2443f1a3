using System;
using System.Threading.Tasks;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// The browser-less twin of CallbackRequestWithBrowser: parses the raw request into
    /// RequestType and hands it to the handler.
    /// </summary>
    internal class CallbackRequest<RequestType, ResponseType> :
        CallbackRequestBase
        where RequestType : BaseRequest
        where ResponseType : BaseResponse
    {
        private readonly Func<RequestType, Task<RequestResult<ResponseType>>> _handlerFunc;

        public CallbackRequest(Func<RequestType, Task<RequestResult<ResponseType>>> handlerFunc)
        {
            _handlerFunc = handlerFunc;
        }

        async Task<RequestResult<BaseResponse>> CallbackRequestBase.Process(InputMessage inputMessage)
        {
            if (!JsonTools.JObjectTo<RequestType>(inputMessage.RequestRaw, out var req))
            {
                WebAppLogger.Error("Returning InputErrorJsonParse because could not parse input json: " + inputMessage.RequestRaw?.ToString());
                return new RequestResult<BaseResponse>(RequestResultCode.InputErrorJsonParse);
            }

            var result = await _handlerFunc(req);
            return (result.Data != null)
                ? new RequestResult<BaseResponse>(result.Data)
                : new RequestResult<BaseResponse>(result.Status);
        }
    }
}
