using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using MessagePipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UiPath.Code.Shared.BrowserRequests;
using UiPath.WebAppDotNetHook;
using Xunit;

namespace Tests
{
    public class WebAppHookTests
    {
        /// <summary>
        /// Runs the handler synchronously and parses its envelope, whose "data" is itself a JSON
        /// string and not a nested object.
        /// </summary>
        private static JObject Process(string request) =>
            JObject.Parse(new RequestHandler().ProcessRawRequest(request).GetAwaiter().GetResult());

        [Fact]
        public void ProcessRawRequest_AnswersBrowserlessRequests()
        {
            // Request ids 1, 2 and 23 are answered without a browser, so the result JSON appears
            // escaped inside the envelope string.
            Assert.Equal("{\"resultCode\":0,\"data\":\"{\\\"retCode\\\":0}\"}", Process("{\"id\":1}").ToString(Formatting.None));
            Assert.Equal("{\"retCode\":1}", (string)Process("{\"id\":2}")["data"]);
            Assert.Equal("{\"frameIds\":[0.0]}", (string)Process("{\"id\":23}")["data"]);
        }

        [Fact]
        public void ProcessRawRequest_TextThatIsNotARequest_GetsTheParseErrorEnvelope()
        {
            Assert.Equal("{\"resultCode\":2,\"data\":\"\"}", Process("not json").ToString(Formatting.None));
            // "null" parses as JSON but is not a request, so it gets the same resultCode 2
            // envelope with empty data as unparsable text.
            Assert.Equal("{\"resultCode\":2,\"data\":\"\"}", Process("null").ToString(Formatting.None));
        }

        [Fact]
        public void CodeGenScripts_KeysCarryTheProductVersion()
        {
            // The version is built into the window keys of the generated scripts, so changing it
            // changes every key asserted below.
            Assert.Equal("1.0_0_0_1_0", Product.Version);
            Assert.Contains("window['g_uipath_embedded_sharp_1.0_0_0_1_0'].ProcessRequest_JsonResponse({\"id\":1}, 7);",
                CodeGenScripts.WrapRequestInput("{\"id\":1}", 7));
            Assert.Contains("window['g_uipath_embedded_args_1.0_0_0_1_0'] = {\"hookType\":\"sharp\",\"modeSingleFrame\":true,",
                CodeGenScripts.GetBrowserDriverArgsScript(true));
        }

        /// <summary>
        /// The property name follows the System.Text.Json attribute, the ignored property is
        /// dropped and the name is camel-cased, but dictionary keys keep their case.
        /// </summary>
        private class Contract
        {
            [JsonPropertyName("renamed")] public string Original { get; set; } = "a";
            [System.Text.Json.Serialization.JsonIgnore] public string Hidden { get; set; } = "b";
            public Dictionary<string, int> AttrMap { get; set; } = new Dictionary<string, int> { ["KeepCase"] = 1 };
        }

        [Fact]
        public void Resolver_GivesSystemTextJsonNames()
        {
            JsonTools.ObjectToJson(new Contract(), out string json);
            Assert.Equal("{\"renamed\":\"a\",\"attrMap\":{\"KeepCase\":1}}", json);
        }

        [Fact]
        public void IsTargetingWebCtrl_OnlyForANamedElement()
        {
            Assert.False(RequestHandler.IsTargetingWebCtrl(new BaseRequest()));
            // Malformed CustomId JSON and an empty elementId both give false instead of throwing.
            Assert.False(RequestHandler.IsTargetingWebCtrl(new BaseRequest { CustomId = "{broken" }));
            Assert.False(RequestHandler.IsTargetingWebCtrl(new BaseRequest { CustomId = "{\"elementId\":\"\"}" }));
            Assert.True(RequestHandler.IsTargetingWebCtrl(new BaseRequest { CustomId = "{\"elementId\":\"buy\"}" }));
        }

        [Fact]
        public void Server_AnswersARequestReadInPiecesAndServesAfterAClientLeaves()
        {
            WebAppHook.Start("tests.server", new MessagePipeFactory());
            // A request of over 10000 characters sent in 7-character chunks makes the server join
            // many pieces.
            string request = "{\"id\":1,\"customId\":\"" + new string('x', 10000) + "\"}";

            Assert.Equal("{\"resultCode\":0,\"data\":\"{\\\"retCode\\\":0}\"}", MessagePipe.Call("tests.server", request, chunkSize: 7));
            // The null call returns null, and the next call checks that the server still answers
            // after it.
            Assert.Null(MessagePipe.Call("tests.server", null));
            Assert.Equal("{\"resultCode\":0,\"data\":\"{\\\"frameIds\\\":[0.0]}\"}", MessagePipe.Call("tests.server", "{\"id\":23}"));
        }
    }

    /// <summary>
    /// The repeater against a browser that answers with scripted results.
    /// </summary>
    public class RequestRepeaterTests
    {
        private class ScriptedBrowser : IBrowser
        {
            public readonly List<string> Answers = new List<string>();
            public readonly List<string> Scripts = new List<string>();
            public string Repeated;
            public int Delay;

            public string Id => "1";
            public IntPtr BrowserWindow => IntPtr.Zero;
            public IVisual VisualElement => null;
            public bool IsModeSingleFrame => true;
            public RequestResultCode IsLoading(out bool isLoading) { isLoading = false; return RequestResultCode.Success; }
            public RequestResultCode GetTitle(out string title) { title = null; return RequestResultCode.Fail; }
            public RequestResultCode GetURL(out string url) { url = null; return RequestResultCode.Fail; }
            public bool IsActive() => true;
            public bool SetFocus() => true;

            public async Task<RequestResultRaw> ExecuteScript(string script, TimeSpan? timeout = null)
            {
                Scripts.Add(script);
                await Task.Delay(Delay);
                // Gives the answers in call order, then Repeated for every later call, which is
                // null when not set.
                return new RequestResultRaw(RequestResultCode.Success, Scripts.Count <= Answers.Count ? Answers[Scripts.Count - 1] : Repeated);
            }
        }

        private static string Forward(int forwardType) =>
            "{\"crossFrameForward\":{\"header\":{\"id\":10,\"requestIdx\":3,\"customId\":\"c\"}," +
            "\"data\":{\"forwardType\":" + forwardType + ",\"customData\":{\"step\":2},\"errorResult\":{\"retCode\":1}}}}";

        private static RequestResultRaw Run(ScriptedBrowser browser, TimeSpan? timeout = null) =>
            RequestRepeater.ExecuteScript(browser, "{\"id\":10}", timeout).GetAwaiter().GetResult();

        [Fact]
        public void SameFrameForward_RepeatsTheRequestWithTheForwardedInput()
        {
            var browser = new ScriptedBrowser { Answers = { Forward(0), "{\"value\":\"done\"}" } };
            var result = Run(browser);

            Assert.Equal((RequestResultCode.Success, "{\"value\":\"done\"}"), (result.Status, (string)result.Data));
            Assert.Equal(2, browser.Scripts.Count);
            // The repeated request takes requestIdx 3 and customId "c" from the forward header.
            Assert.Contains("\"crossFrameInput\":{\"forwardType\":0,\"customData\":{\"step\":2},\"targetFrameId\":{},\"requestIdx\":3},\"tabId\":0,\"frameId\":0.0,\"customId\":\"c\",\"id\":10", browser.Scripts[1]);
        }

        [Fact]
        public void SameFrameForwards_StopAtTheLimitWithTheErrorResult()
        {
            var browser = new ScriptedBrowser { Repeated = Forward(0) };
            // With a 30-second timeout the forward limit, not time, ends the loop, and the
            // errorResult's retCode 1 comes back as a success.
            var result = Run(browser, TimeSpan.FromSeconds(30));

            Assert.Equal(RequestResultCode.Success, result.Status);
            Assert.Equal(1, JObject.Parse((string)result.Data)["retCode"]);
            Assert.Equal(100, browser.Scripts.Count);
        }

        [Fact]
        public void OtherForwardKinds_AreAParseError()
        {
            Assert.Equal(RequestResultCode.RequestRepeatJsonParseError, Run(new ScriptedBrowser { Answers = { Forward(1) } }).Status);
        }

        [Fact]
        public void Forwards_StopAtTheTimeout()
        {
            // At 20 ms per script, a 100 ms timeout allows only a few scripts, far below the limit
            // of 100.
            var browser = new ScriptedBrowser { Repeated = Forward(0), Delay = 20 };
            Assert.Equal(RequestResultCode.ScriptEvalTimeout, Run(browser, TimeSpan.FromMilliseconds(100)).Status);
            Assert.True(browser.Scripts.Count < 100);
        }
    }
}
