/*
 * Runs a request script in a browser and runs it again for as long as the script's reply asks for
 * a same-frame forward. Each call takes the next value of a static counter as its request index
 * and wraps the JSON with it. After each forward reply, the input is rebuilt from the forward's
 * header and data. The loop ends on a failed or non-string result, a non-forward reply, an
 * unsupported forward, the retry limit, or the deadline.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    internal static class RequestRepeater
    {
        private const int s_MaxFwdRetryCount = 100;

        /// <summary>
        /// Shared across calls; each ExecuteScript takes the current value as its index and then
        /// advances it.
        /// </summary>
        private static int s_requestIdx = default;

        public static async Task<RequestResultRaw> ExecuteScript(
            IBrowser browser,
            string inputJson,
            TimeSpan? timeoutOpt = null)
        {
            int callFwdCount = 0;
            
            string json = inputJson;
            int requestIdx = s_requestIdx;

            s_requestIdx++;


            // Without a timeout both stay null, so the script calls get no limit and the loop has
            // no deadline.
            Stopwatch timer = null;
            TimeSpan? timeLeft = null;

            if (timeoutOpt != null)
            {
                timer = Stopwatch.StartNew();
                timeLeft = timeoutOpt;
            }

            RequestResultRaw innerRes = new RequestResultRaw(RequestResultCode.Fail);

            while (true)
            {
                // Wrap the request json to know which object of the inputArray to consume
                string wrappedInputJsonArray =
                    CodeGenScripts.WrapRequestInput(json, requestIdx);

                innerRes = await browser.ExecuteScript(wrappedInputJsonArray, timeLeft);
                if (innerRes.Status != RequestResultCode.Success)
                {
                    return innerRes;
                }

                // Only a string result can carry a forward; any other Data is passed back as it
                // is.
                if (!(innerRes.Data is string resultJson))
                {
                    return innerRes;
                }

                // A result that does not parse as a forward reply, or that has no
                // CrossFrameForward, is the final answer.
                CrossFrameForward crossFrameForward = TryParseCrossFrameForward(innerRes);
                if (crossFrameForward == null)
                {
                    // no cross frame forwards
                    return innerRes;
                }

                // Same-frame repeats count toward the limit; other forward kinds end below as parse
                // errors.
                if (crossFrameForward.Data.ForwardType == CrossFrameForwardType.ToSameFrame)
                {
                    callFwdCount += 1;
                    // With a limit of 100 the script runs 100 times. The 100th same-frame forward
                    // stops the loop and returns Success carrying the forward's ErrorResult text
                    // instead of result data.
                    if (callFwdCount >= s_MaxFwdRetryCount)
                    {
                        WebAppLogger.Error(
                            $"RequestRepeater exceeded max retry count: callFwdCount={callFwdCount}, " +
                            $"s_MaxFwdRetryCount={s_MaxFwdRetryCount}");
                        return new RequestResultRaw(RequestResultCode.Success, crossFrameForward.Data.ErrorResult.ToString());
                    }
                }

                RequestWithCrossFrameInput input = GetCrossFrameRequest(crossFrameForward);
                if (input == null)
                {
                    return new RequestResultRaw(RequestResultCode.RequestRepeatJsonParseError);
                }

                WebAppLogger.Info("RequestRepeater will repeat the request.");
                // The rebuilt input replaces json, and the same requestIdx wraps it on the next
                // pass.
                JsonTools.ObjectToJson(input, out json);

                // We'd better receive all responses before the deadline!
                if (timeoutOpt != null)
                {
                    // Remaining time is the original timeout minus the elapsed time: with 5 s
                    // allowed and 3.2 s used, the next call gets 1.8 s, and zero or less leaves
                    // the loop.
                    timeLeft = timeoutOpt.Value.Subtract(timer.Elapsed);
                    if (timeLeft <= TimeSpan.Zero)
                    {
                        break;
                    }
                }
            }

            // Reached only through the deadline break, so timeoutOpt has a value here.
            WebAppLogger.Error($"RequestRepeater exceeded timeout={timeoutOpt.Value.TotalMilliseconds}ms");
            return new RequestResultRaw(RequestResultCode.ScriptEvalTimeout);
        }

        private static CrossFrameForward TryParseCrossFrameForward(RequestResultRaw result)
        {
            JsonTools.JsonTo(result.Data as string, out ResponseWithCrossFrameForward responseWithFwd);
            if (responseWithFwd == null)
            {
                return null;
            }

            return responseWithFwd.CrossFrameForward;
        }

        private static RequestWithCrossFrameInput GetCrossFrameRequest(CrossFrameForward crossFrameForward)
        {
            var fwdData = crossFrameForward.Data;
            var fwdHdr = crossFrameForward.Header;
            switch (crossFrameForward.Data.ForwardType)
            {
                case CrossFrameForwardType.ToSameFrame:
                {
                    // The header's RequestIdx is carried into the new input data.
                    var inCrossFrameData = new CrossFrameInputData(
                        fwdData.ForwardType,
                        fwdData.CustomData,
                        new TargetFrameId(), // target window should be added by caller
                        fwdHdr.RequestIdx
                    );

                    // Id, flags, timeout, tab, frame and custom id are copied unchanged from the
                    // forward header.
                    return new RequestWithCrossFrameInput(
                        inCrossFrameData,
                        fwdHdr.Id,
                        fwdHdr.MetadataFlags,
                        fwdHdr.Timeout,
                        fwdHdr.TabId,
                        fwdHdr.FrameId,
                        fwdHdr.CustomId);
                }
                // Any other forward type yields null, which ExecuteScript turns into
                // RequestRepeatJsonParseError.
                default:
                    WebAppLogger.Error("Only CrossFrameForwardType.ToSameFrame is supported. Cannot handle forwardType: " +
                                       crossFrameForward.Data.ForwardType.ToString());
                    return null;
            }
        }
    }
}
