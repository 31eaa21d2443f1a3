using Newtonsoft.Json;
using System;
using System.Globalization;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Writes a TimeSpan as a string of whole total milliseconds and reads it back as an int
    /// millisecond count.
    /// </summary>
    internal class TimeSpanConverter : JsonConverter<TimeSpan>
    {
        public override void WriteJson(JsonWriter writer, TimeSpan value, JsonSerializer serializer)
        {
            // Fractional milliseconds are dropped, e.g. 1500.5 ms is written as "1500", so the
            // reader's int parse takes the text back in any culture.
            string time_string = ((int)value.TotalMilliseconds).ToString(CultureInfo.InvariantCulture);
            writer.WriteValue(time_string);
        }

        public override TimeSpan ReadJson(JsonReader reader, Type objectType, TimeSpan existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Convert.ToInt32 rounds fractional values and throws on values outside the int range.
            int milliseconds = Convert.ToInt32(reader.Value);
            var timeSpan = new TimeSpan(0, 0, 0, 0, milliseconds);

            return timeSpan;
        }
    }
}
