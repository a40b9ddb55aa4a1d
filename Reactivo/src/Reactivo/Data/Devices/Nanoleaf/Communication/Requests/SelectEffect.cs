/*
 * Effect selection body; it has no JsonObject title and is sent straight through JsonConvert.
 */
using Newtonsoft.Json;

namespace Reactivo.Data.Devices.Nanoleaf.Communication.Requests
{
	class SelectEffect
	{
		public SelectEffect(string value)
		{
			this.Value = value;
		}

		[JsonProperty("select")]
		public string Value { get; }
	}
}
