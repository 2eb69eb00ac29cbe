// What Unity's asset loading does: each ScriptableObject filled from Data/<AssetType>.json (fields as Unity serializes them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Data
    {
        /// <summary>
        /// Resolved next to the running assembly, not the working directory.
        /// </summary>
        public static string Dir => Path.Combine(AppContext.BaseDirectory, "Data");

        public static string Read(string file) => File.ReadAllText(Path.Combine(Dir, file));

        static readonly JsonSerializerSettings Settings = new() { ContractResolver = new UnityFields(), Converters = { new ArtConverter() } };

        public static T Asset<T>() where T : ScriptableObject
        {
            var so = ScriptableObject.CreateInstance<T>();
            // Named after its type, just as its JSON file is.
            so.name = typeof(T).Name;
            var path = Path.Combine(Dir, typeof(T).Name + ".json");
            // A missing file leaves field defaults; PopulateObject fills the existing instance, so
            // fields absent from the JSON keep their initializers.
            if (File.Exists(path)) JsonConvert.PopulateObject(File.ReadAllText(path), so, Settings);
            return so;
        }

        public static T Load<T>(string file) => JsonConvert.DeserializeObject<T>(Read(file), Settings);

        // Public or [SerializeField] instance fields of the game's and framework's types, private ones included.
        class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var list = new List<MemberInfo>();
                // Walks up the base types and stops at the first UnityEngine type or object, so
                // Unity's own fields never take part.
                for (var t = type; t != null && t.Namespace?.StartsWith("UnityEngine") != true && t != typeof(object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute))));
                return list;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization ms)
            {
                var p = base.CreateProperty(member, ms);
                // Every selected field is made readable and writable, so private [SerializeField]
                // fields are filled too.
                p.Readable = p.Writable = true;
                return p;
            }
        }

        // Art is a blank placeholder: a name in the JSON becomes a named sprite, texture or other asset object.
        class ArtConverter : JsonConverter
        {
            public override bool CanConvert(Type t) =>
                typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject);

            public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
            {
                if (r.TokenType == JsonToken.Null) return null;
                // A string gives the object's name; any other token names it after the target
                // type, and a JSON object is then used to fill the new instance.
                var name = r.TokenType == JsonToken.String ? (string)r.Value : t.Name;
                if (typeof(Sprite).IsAssignableFrom(t)) return B.Art(name);
                if (typeof(Texture).IsAssignableFrom(t)) return new Texture2D(1, 1) { name = name };
                // ScriptableObjects need CreateInstance; other types go through their constructor,
                // non-public ones included.
                var o = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : (Object)Activator.CreateInstance(t, true);
                o.name = name;
                if (r.TokenType == JsonToken.StartObject) s.Populate(r, o);
                return o;
            }

            /// <summary>
            /// Only reading is supported; writing these objects throws.
            /// </summary>
            public override bool CanWrite => false;
            public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => throw new NotSupportedException();
        }
    }
}
