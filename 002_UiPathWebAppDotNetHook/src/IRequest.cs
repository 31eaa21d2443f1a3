using System.Threading.Tasks;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// A handler that RequestHandler maps to a message id.
    /// </summary>
    internal interface IRequest
    {
    }

    /// <summary>
    /// A handler that needs no browser.
    /// </summary>
    internal interface CallbackRequestBase : IRequest
    {
        Task<RequestResult<BaseResponse>> Process(InputMessage inputMessage);
    }

    /// <summary>
    /// A handler for the browser that the request names.
    /// </summary>
    internal interface CallbackRequestWithBrowserBase : IRequest
    {
        Task<RequestResult<BaseResponse>> Process(IBrowser browser, InputMessage inputMessage);
    }
}
