using System;
using Newtonsoft.Json.Linq;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// What a script request hands the page driver: the request JSON, its parsed form (into which
    /// metadata is merged), the timeout and the metadata flags.
    /// </summary>
    internal interface IScriptInputs
    {
        string InputJson { get; }
        TimeSpan? Timeout { get; }
        MetadataFlags Flags { get; }
        JObject RequestRaw { get; }
    }
}
