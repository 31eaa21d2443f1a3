using Newtonsoft.Json.Linq;
using System;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Carries a prepared request JSON with an optional timeout and flags, and the request parsed
    /// from it as RequestRaw.
    /// </summary>
    internal class BaseScriptInputs : IScriptInputs
    {
        public string InputJson { get; private set; }
        public TimeSpan? Timeout { get; private set; }
        public MetadataFlags Flags { get; private set; }
        public JObject RequestRaw { get; private set; }

        public BaseScriptInputs(
            string inputJson,
            TimeSpan? timeout = null,
            MetadataFlags flags = MetadataFlags.None)
        {
            InputJson  = inputJson;
            Timeout    = timeout;
            Flags      = flags;

            JsonTools.JsonTo<JObject>(inputJson, out var inputObj);
            RequestRaw = inputObj;
        }
    }
}
