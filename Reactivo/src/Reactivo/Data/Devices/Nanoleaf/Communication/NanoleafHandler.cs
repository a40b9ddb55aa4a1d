/*
 * Talks to a Nanoleaf controller over its REST API on port 16021 with RestSharp. TryToConnectToNew
 * must succeed first, because it gets the auth token that every other URL contains. The IP and
 * token are persisted, so a saved token can be reused. Each call builds its own client and uses
 * the Timeout property.
 */
using RestSharp;
using ValneVio.SystemUtils;
using System;
using System.Net;
using Newtonsoft.Json;
using ValneVio.Xml;
using Reactivo.Data.Devices.Nanoleaf.Communication.Requests;
using System.Windows;
using Reactivo.Data.Devices.Nanoleaf.Communication.Layout;
using DataFormat = RestSharp.DataFormat;

namespace Reactivo.Data.Devices.Nanoleaf.Communication
{
	class NanoleafHandler
	{
		/// <summary>
		/// Copied into each RestClient; the default is -1.
		/// </summary>
		public int Timeout
		{
			get;
			set;
		} = -1;

		[XmlStclSerialized(SaveName = "IP")]
		private string ip = "192.168.X.X";		// Device IP

		[XmlStclSerialized(SaveName = "Token")]
		private string token = string.Empty;    // Token
		public NanoleafHandler()
		{
		}

		#region Propierties

		/// <summary>
		/// Only checks that a token is stored; the device is not contacted.
		/// </summary>
		public bool IsConnected
		{
			get { return !string.IsNullOrEmpty(Token); }
		}

		public string IP
		{
			get { return ip; }
			set { ip = value; }
		}

		public string Token
		{
			get { return token; }
			set { token = value; }
		}

		#endregion

		/// <summary>
		/// Asks the device for a new auth token. A non-OK status, an unparseable or null body, or a
		/// missing auth_token key gives false, and the last case also clears Token.
		/// </summary>
		public bool TryToConnectToNew()
		{
			// Require user to push one button on the device to connect to it
			var client = new RestClient("http://" + ip + ":16021/api/v1/new");
			client.Timeout = Timeout;
			var request = new RestRequest(Method.POST);
			IRestResponse response = client.Execute(request);

			Console.WriteLine(response.Content);

			// If not OK, return false, we should not expect a response back
			if (response.StatusCode != HttpStatusCode.OK)
			{
				EZLogger.Error("Unable to connect to Nanoleaf, error: " + response.StatusCode);
				return false;
			}

			dynamic info = JsonConvert.DeserializeObject(response.Content);
			// If some token is there, let's get it
			if (info == null)
				return false;
			try
			{
				Token = info["auth_token"];
				EZLogger.Info("New connection established to Nanoleaf controller");
			}
			catch (Exception ex)
			{
				EZLogger.Error(ex.ToString());
				Token = string.Empty;
				return false;
			}
			return true;
		}

		/// <summary>
		/// The HTTP status is not checked, so false only means no token or a body that Newtonsoft
		/// cannot parse.
		/// </summary>
		public bool GetInfo(out dynamic info)
		{
			info = null;
			if (!IsConnected)
			{
				return false;
			}
			var client = new RestClient("http://" + ip + ":16021/api/v1/" + Token + "/");
			client.Timeout = Timeout;
			var request = new RestRequest(Method.GET);
			IRestResponse response = client.Execute(request);

			try
			{
				info = JsonConvert.DeserializeObject(response.Content);
			}
			catch(Exception ex)
			{
				EZLogger.Error(ex.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs without the IsConnected check and returns null when the body cannot be
		/// deserialized.
		/// </summary>
		public LayoutNF GetLayout()
		{
			var client = new RestClient("http://" + ip + ":16021/api/v1/" + Token + "/panelLayout/layout");
			client.Timeout = Timeout;
			var request = new RestRequest(Method.GET);
			IRestResponse response = client.Execute(request);

			try
			{
				return JsonConvert.DeserializeObject<LayoutNF>(response.Content);
			}
			catch (Exception ex)
			{
				EZLogger.Error(ex.ToString());
			}

			return null;
		}

		/// <summary>
		/// Sends {"on":{"value":true}} to the state endpoint. The result is true whatever the
		/// response.
		/// </summary>
		public bool TurnOn()
		{
			var client = new RestClient("http://" + ip + ":16021/api/v1/" + Token + "/");
			client.Timeout = Timeout;
			var request = new RestRequest("state", Method.PUT);
			request.RequestFormat = DataFormat.Json;
			string req = JSONSerializer.Serialize(new OnOff(true));
			request.AddParameter("application/json", req, ParameterType.RequestBody);
			var result = client.Execute(request);
			Console.WriteLine(result.Content);
			return true;
		}

		public bool TurnOff()
		{
			var client = new RestClient("http://" + ip + ":16021/api/v1/" + Token + "/");
			client.Timeout = Timeout;
			var request = new RestRequest("state", Method.PUT);
			request.RequestFormat = DataFormat.Json;
			string req = JSONSerializer.Serialize(new OnOff(false));
			request.AddParameter("application/json", req, ParameterType.RequestBody);
			var result = client.Execute(request);
			Console.WriteLine(result.Content);
			return true;
		}

		/// <summary>
		/// Serialized directly, without a title wrapper, so the body is {"select":"&lt;name&gt;"}.
		/// The result is true whatever the response.
		/// </summary>
		public bool SelectEffect(string eff)
		{
			var client = new RestClient("http://" + ip + ":16021/api/v1/" + Token + "/");
			client.Timeout = Timeout;
			var request = new RestRequest("effects", Method.PUT);
			request.RequestFormat = DataFormat.Json;
			string req = JsonConvert.SerializeObject(new SelectEffect(eff));
			request.AddParameter("application/json", req, ParameterType.RequestBody);
			client.Execute(request);
			return true;
		}

		/// <summary>
		/// Puts the device into external-control streaming with a wrapped {"write":{...}} body, and
		/// returns the stream settings from the reply, or null when not connected or the reply
		/// cannot be parsed.
		/// </summary>
		public StreamModeSettings GoToStreamMode()
		{
			if (!IsConnected)
			{
				return null;
			}

			var client = new RestClient("http://" + ip + ":16021/api/v1/" + Token + "/");
			client.Timeout = Timeout;
			RestRequest request = new RestRequest("effects", Method.PUT);
			request.RequestFormat = DataFormat.Json;
			string req = JSONSerializer.Serialize(new StartStream());
			request.AddParameter("application/json", req, ParameterType.RequestBody);
			IRestResponse response = client.Execute(request);
			try
			{
				JsonConvert.DeserializeObject(response.Content);
				return JsonConvert.DeserializeObject<StreamModeSettings>(response.Content);
			}
			catch (Exception ex)
			{
				EZLogger.Error(ex.ToString());
			}
			return null;
		}
	}
}
