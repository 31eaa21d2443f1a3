using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WebAppDotNetHook.SystemTextJsonCompatibility
{
    /// <summary>
    /// Gives the shared contracts the JSON names that System.Text.Json gives them: its
    /// [JsonPropertyName] and [JsonIgnore] are honoured, other names are camel-cased (dictionary
    /// keys are kept).
    /// </summary>
    internal class SystemTextJsonToNewtonsoftJson : DefaultContractResolver
    {
        public static readonly SystemTextJsonToNewtonsoftJson Instance = new SystemTextJsonToNewtonsoftJson();

        private SystemTextJsonToNewtonsoftJson()
        {
            NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = false };
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            var name = member.GetCustomAttribute<System.Text.Json.Serialization.JsonPropertyNameAttribute>();
            if (name != null)
            {
                property.PropertyName = name.Name;
            }
            if (member.GetCustomAttribute<System.Text.Json.Serialization.JsonIgnoreAttribute>() != null)
            {
                property.Ignored = true;
            }
            return property;
        }
    }
}
