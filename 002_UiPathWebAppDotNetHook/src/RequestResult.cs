/*
 * Pairs a status code with a typed response: the response constructor always sets Success, and the
 * code-only constructor leaves Data at its default of null.
 */
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    internal struct RequestResult<ResponseType> where ResponseType : BaseResponse
    {
        public readonly RequestResultCode Status;
        public readonly ResponseType Data;

        public RequestResult(RequestResultCode s)
            : this(s, default)
        { }

        public RequestResult(ResponseType response)
            : this(RequestResultCode.Success, response)
        {
        }

        private RequestResult(RequestResultCode resultCode, ResponseType response)
        {
            Status = resultCode;
            Data = response;
        }
    }
}
