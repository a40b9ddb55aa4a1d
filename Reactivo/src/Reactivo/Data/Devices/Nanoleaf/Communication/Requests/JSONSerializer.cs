/*
 * Serializes an object wrapped in a single property named by its JsonObject attribute's Title, for
 * example OnOff(true) becomes {"on":{"value":true}}.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Reactivo.Data.Devices.Nanoleaf.Communication.Requests
{
	public static class JSONSerializer
	{
		public static string Serialize<T>(T o)
		{
			// Reads the attribute from the runtime type, so o must be non-null and its class must
			// carry JsonObjectAttribute with a Title.
			var typeAttribute = o.GetType().GetCustomAttribute(typeof(JsonObjectAttribute)) as JsonObjectAttribute;
			JToken jToken = JToken.FromObject(o);
			var jObject = new JObject(new JProperty(typeAttribute.Title, jToken));
			return jObject.ToString();
		}
	}
}
