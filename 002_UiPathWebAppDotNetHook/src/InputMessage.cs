/*
 * Wraps one incoming request JSON as three views: the raw JObject, RequestMetadata and
 * EmbeddedDotNetRequest. It exposes them as IScriptInputs, with the timeout and flags taken from
 * the metadata.
 */
using System;
using Newtonsoft.Json.Linq;
using UiPath.Code.Shared.BrowserRequests;

namespace UiPath.WebAppDotNetHook
{
    internal class InputMessage : IScriptInputs
    {
        private TimeSpan? _timeout;
        
        private InputMessage(JObject requestRaw, RequestMetadata baseReq, EmbeddedDotNetRequest embeddedReq)
        {
            RequestRaw = requestRaw;
            BaseView = baseReq;
            EmbeddedView = embeddedReq;

            // A zero Timeout means no limit and becomes null; any other value is taken as
            // milliseconds, so 5000 becomes 5 seconds.
            if (baseReq.Timeout == 0)
            {
                _timeout = null;
                return;
            }
            
            _timeout = new TimeSpan(0, 0, 0, 0, (int)BaseView.Timeout);
        }

        /// <summary>
        /// Parses the same text three times; null is returned if any parse throws or the text
        /// (null or the JSON null literal) gives no request.
        /// </summary>
        public static InputMessage CreateFrom(string request)
        {
            if (!JsonTools.JsonTo<JObject>(request, out var jObj))
            {
                return null;
            }
            
            if (!JsonTools.JsonTo<RequestMetadata>(request, out var baseReq) || baseReq == null)
            {
                return null;
            }

            // Unlike the metadata, a null EmbeddedView is accepted.
            if (!JsonTools.JsonTo<EmbeddedDotNetRequest>(request, out var embeddedReq))
            {
                return null;
            }

            return new InputMessage(jObj, baseReq, embeddedReq);
        }

        public JObject RequestRaw { get; set; }
        public RequestMetadata BaseView { get; set; }
        public EmbeddedDotNetRequest EmbeddedView { get; set; }

        public string ScriptBeforeRequest { get; set; }

        /// <summary>
        /// Rebuilt from RequestRaw on every read, so edits to the JObject are reflected; a null
        /// RequestRaw gives an empty string, and a failed serialization gives null.
        /// </summary>
        public string InputJson
        {
            get
            {
                if (!JsonTools.ObjectToJson(RequestRaw, out var json))
                {
                    return null;
                }

                return json;
            }
        }
        
        public TimeSpan? Timeout => _timeout;
        /// <summary>
        /// Relies on BaseView being non-null, which CreateFrom ensures.
        /// </summary>
        public MetadataFlags Flags => BaseView.MetadataFlags;
    }
}
