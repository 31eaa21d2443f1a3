using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Recorder.Plugins
{
    /// <summary>
    /// Internal structure only used to transport data over process boundaries;
    /// it's being deserialized from a JSON string originating in the UiNode driver.
    /// </summary>

    [DataContract]
    public class TaskMiningInfo
    {
        [DataMember(Name = "hwnd")]
        public int Hwnd { get; set; }

        [DataMember(Name = "topHwnd")]
        public int TopHwnd { get; set; }

        [DataMember(Name = "selector")]
        public string Selector { get; set; }

        [DataMember(Name = "screenRect")]
        public int[] ScreenRect { get; set; }

        [DataMember(Name = "attributes")]
        public Dictionary<string, string> Attributes { get; set; }

        //used to instruct the UI robot what type of window this belongs to
        [DataMember(Name = "suggestedWindowType")]
        public int SuggestedWindowType { get; set; }

        /// <summary>
        /// Attributes and SuggestedWindowType are not compared. SequenceEqual throws if either
        /// ScreenRect is null.
        /// </summary>
        public bool IsEqualTo(TaskMiningInfo cmp)
            => (cmp != null && Hwnd == cmp.Hwnd && TopHwnd == cmp.TopHwnd && Selector == cmp.Selector &&
                Enumerable.SequenceEqual(ScreenRect, cmp.ScreenRect));

        public static TaskMiningInfo FromUiNodeResult(string json)
        {
            // Simple dictionary format lets "attributes" arrive as a plain JSON object such as
            // {"name":"OK"}, not as an array of key/value pairs.
            var serializer = new DataContractJsonSerializer(typeof(TaskMiningInfo),
                new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });
            // Encoding.Unicode writes UTF-16 LE, which the JSON reader detects on its own, so the
            // bytes need no declared encoding.
            using var ms = new MemoryStream(Encoding.Unicode.GetBytes(json));
            // A malformed string throws here rather than returning null.
            return serializer.ReadObject(ms) as TaskMiningInfo;
        }
    }
}
