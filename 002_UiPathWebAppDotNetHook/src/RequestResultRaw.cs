/*
 * Untyped script result: a status plus any Data, which RequestRepeater treats as reply JSON when
 * it is a string.
 */
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
  internal struct RequestResultRaw
  {
      public readonly RequestResultCode Status;
      public readonly object Data;

      public RequestResultRaw(RequestResultCode s)
      {
          Status = s;
          Data = null;
      }

      public RequestResultRaw(RequestResultCode s, object d)
      {
          Status = s;
          Data = d;
      }
  }
}
