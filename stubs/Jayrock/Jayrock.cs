// Stand-in for the Jayrock JSON library, which NuGet does not serve: only the members that src/
// calls, handing the parsing and the mapping on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Jayrock.Json {
	/// <summary>A JSON object, in its members' order; a missing key reads as null. ToString() is its JSON text.</summary>
	public class JsonObject : OrderedDictionary {
		/// <summary>The object's JSON text.</summary>
		public override string ToString() {
			return Newtonsoft.Json.JsonConvert.SerializeObject(this);
		}
	}

	/// <summary>A JSON array. ToString() is its JSON text.</summary>
	public class JsonArray : ArrayList {
		/// <summary>The array's JSON text.</summary>
		public override string ToString() {
			return Newtonsoft.Json.JsonConvert.SerializeObject(this);
		}
	}
}

namespace Jayrock.Json.Conversion {
	using Jayrock.Json;

	/// <summary>Reads JSON text.</summary>
	public static class JsonConvert {
		static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
			ContractResolver = new SetterResolver(), DateParseHandling = DateParseHandling.None
		};

		/// <summary>An object as a JsonObject, an array as a JsonArray, a string, a bool, a long or a double, or null.</summary>
		public static object Import(string text) {
			JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
			return Value(JToken.Load(reader));
		}

		/// <summary>A new instance of the type whose properties are set from the members of the same name, in any case.</summary>
		public static object Import(Type type, string text) {
			return Newtonsoft.Json.JsonConvert.DeserializeObject(text, type, settings);
		}

		static object Value(JToken token) {
			switch (token.Type) {
			case JTokenType.Object:
				JsonObject obj = new JsonObject();
				foreach (JProperty member in token.Children<JProperty>()) {
					obj[member.Name] = Value(member.Value);
				}
				return obj;
			case JTokenType.Array:
				JsonArray array = new JsonArray();
				foreach (JToken item in token) {
					array.Add(Value(item));
				}
				return array;
			case JTokenType.Integer:
				return token.Value<long>();
			default:
				return ((JValue) token).Value;
			}
		}

		// Sets properties through private setters too.
		class SetterResolver : DefaultContractResolver {
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				PropertyInfo info = member as PropertyInfo;
				if (info != null) {
					property.Writable = info.GetSetMethod(true) != null;
				}
				return property;
			}
		}
	}
}
