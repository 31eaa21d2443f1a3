using Newtonsoft.Json.Linq;
using System;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Carries a prepared request JSON with an optional timeout and flags. RequestRaw is never
    /// assigned here, so it stays null.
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

            // The parsed object is discarded; only the JSON string is kept as InputJson.
            JsonTools.JsonTo<JObject>(inputJson, out var inputObj);
        }
    }
}
