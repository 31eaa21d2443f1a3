using Newtonsoft.Json;
using System;

namespace UiPath.WebAppDotNetHook
{
    /// <summary>
    /// Writes a TimeSpan as a string of total milliseconds and reads it back as an int millisecond
    /// count.
    /// </summary>
    internal class TimeSpanConverter : JsonConverter<TimeSpan>
    {
        public override void WriteJson(JsonWriter writer, TimeSpan value, JsonSerializer serializer)
        {
            // Fractional milliseconds are kept in the written text, e.g. "1500.5", and with some
            // cultures they appear with a comma.
            string time_string = $"{value.TotalMilliseconds}";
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
