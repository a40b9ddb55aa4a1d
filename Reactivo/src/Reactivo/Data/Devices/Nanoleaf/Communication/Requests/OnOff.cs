/*
 * Request body for turning the device on or off, wrapped under "on" by JSONSerializer.
 */
using Newtonsoft.Json;

namespace Reactivo.Data.Devices.Nanoleaf.Communication.Requests
{
	[JsonObjectAttribute(Title = "on")]
	class OnOff
	{
		public OnOff(bool value)
		{
			this.Value = value;
		}

		[JsonProperty("value")]
		public bool Value { get; }
	}
}
