/*
 * Converts between JSON text and Newtonsoft tokens, indenting output unless the injected options
 * turn indentation off.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenject;

namespace Serialization
{
    public class SerializationManager
    {
        [Inject] private SerializationOptions _options;

        public string ToJson(JToken token) =>
            token.ToString(_options == null || _options.indented ? Formatting.Indented : Formatting.None);

        public JObject FromJson(string json) => JObject.Parse(json);
    }
}
