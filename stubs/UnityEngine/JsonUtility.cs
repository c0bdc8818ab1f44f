// Stand-in for the Unity engine (UnityEngine.JsonUtility), handing on to Newtonsoft.Json with
// Unity's rules: public fields and [SerializeField] private fields, no properties.
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        private sealed class UnityFieldsResolver : DefaultContractResolver
        {
            protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                // Unlike Unity, this list keeps readonly fields and fields whose types lack
                // [Serializable], and it misses private [SerializeField] fields declared in base
                // classes, which GetFields does not return.
                return objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized)
                    .Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
