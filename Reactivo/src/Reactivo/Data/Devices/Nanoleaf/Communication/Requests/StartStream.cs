using Newtonsoft.Json;

namespace Reactivo.Data.Devices.Nanoleaf.Communication.Requests
{
	/// <summary>
	/// Serialized as {"write":{...}}, asking the device for external control, version v1 (the packets NanoleafRenderer builds).
	/// </summary>
	[JsonObjectAttribute(Title = "write")]
	class StartStream
	{
		[JsonProperty("command")]
		public string Command { get; } = "display";

		[JsonProperty("animType")]
		public string AnimType { get; } = "extControl";

		[JsonProperty("extControlVersion")]
		public string ExtControlVersion { get; } = "v1";
	}
}
