/*
 * Calls the DrateRix web API through one HttpClient that every instance shares, and turns JSON
 * replies into model objects. Public methods build a relative URI, send it through the private Get
 * or PostJson helpers and deserialize the body with Json.NET. A failed GET, from a non-success
 * status or an exception, comes back as an empty string. Callers then turn it into null for
 * configuration or an empty sequence for lists. Alert calls carry credentials as escaped
 * query-string values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DrateRix.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using DrateRix;

namespace DrateRix.Data
{
	public class DrateRixServices
	{
		/// <summary>
		/// Static, so the first constructor call fixes BaseAddress for every later instance; a
		/// different baseUri passed afterwards is ignored.
		/// </summary>
		static HttpClient _client;

		#region Constructors

		public DrateRixServices(string baseUri)
		{
			if (_client == null)
			{
				_client = new HttpClient
				{
					BaseAddress = new Uri(baseUri)
				};
			}
		}

		#endregion

		#region Http

		private async Task<string> Get(string uri)
		{
			HttpResponseMessage result = await _client.GetAsync(uri);
			if (result.IsSuccessStatusCode)
			{
				return result.Content.ReadAsStringAsync().Result;
			}
			return string.Empty;
		}

		/// <summary>
		/// Every public GET goes through this overload, so exceptions from formatting, the request
		/// or a timeout all become an empty string. Values are inserted with string.Format, so a
		/// template may hold no braces besides its placeholders.
		/// </summary>
		private async Task<string> Get(string uri, params object[] args)
		{
			try
			{
				return await Get(string.Format(uri, args));
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Unlike Get, this helper catches no exceptions, so POST failures propagate to the caller;
		/// a non-success status still yields an empty string.
		/// </summary>
		private async Task<string> PostJson(string uri, HttpContent data)
		{
			_client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			HttpResponseMessage result = await _client.PostAsync(uri, data);
			if (result.IsSuccessStatusCode)
			{
				return result.Content.ReadAsStringAsync().Result;
			}
			return string.Empty;
		}
		#endregion

		#region WebApi

		public async Task<Configuration> GetConfigurationAsync(string code)
		{
			// Only on Android and iOS is the timeout set to 20 seconds, and it is restored after
			// the call. HttpClient refuses Timeout changes once it has started sending requests,
			// and SetTimeOut swallows that exception, so in that case the existing timeout stays
			// in force.
			TimeSpan previousTimeout = _client.Timeout;

			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
				SetTimeOut(_client, new TimeSpan(0, 0, 20));
			
			var json = await Get("api/Configurations/GetConfigurationByCode/{0}", code);
			if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
				SetTimeOut(_client, previousTimeout);

			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			return JsonConvert.DeserializeObject<Configuration>(json);
		}

		public async Task<IEnumerable<Office>> GetOfficesAsync(string code)
		{
			var json = await Get("api/Offices/GetOffices/{0}", code);
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Office>();
			}
			return JsonConvert.DeserializeObject<Office[]>(json);
		}

		public async Task<IEnumerable<Phone>> GetPhonesAsync(string code)
		{
			var json = await Get("api/Phones/GetPhones/{0}", code);
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Phone>();
			}
			return JsonConvert.DeserializeObject<Phone[]>(json);
		}

		public async Task<IEnumerable<Product>> GetProductsAsync(string code)
		{
			var json = await Get("api/Products/GetProducts/{0}", code);
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Product>();
			}
			return JsonConvert.DeserializeObject<Product[]>(json);
		}

		public async Task<IEnumerable<Alert>> GetAlertsAsync(string company, string username, string password)
		{
			// Each value is percent-encoded, so characters such as & or = cannot split the query;
			// for example "a&b" becomes "a%26b". A null value formats as an empty parameter.
			var json = await Get("api/Alerts/GetAlerts?companyCode={0}&username={1}&password={2}", EscapeQueryValue(company), EscapeQueryValue(username), EscapeQueryValue(password));
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Alert>();
			}
			return JsonConvert.DeserializeObject<Alert[]>(json);
		}

		public async Task ResetAlertsCountAsync(string company, string username, string password)
		{
			// The URI is formatted here, so the throwing PostJson path is used, no content is
			// sent, and the reply body is discarded.
			await PostJson(string.Format("api/Alerts/ResetAlertsCount?companyCode={0}&username={1}&password={2}", EscapeQueryValue(company), EscapeQueryValue(username), EscapeQueryValue(password)), null);
		}

		private static string EscapeQueryValue(string value)
		{
			return value == null ? null : Uri.EscapeDataString(value);
		}

		public async Task PostRegistrationAsync(string platform, string oldRegistrationId, string newRegistrationId, string company, string username, string password, string clientCode, string name, string surname1, string surname2)
		{
			var client = new JObject();
			client.Add("CompanyCode", company);
			client.Add("UserName", username);
			client.Add("Password", password);
			client.Add("ClientCode", clientCode);
			client.Add("Name", name);
			client.Add("Surname1", surname1);
			client.Add("Surname2", surname2);

			var device = new JObject();
			device.Add("Platform", platform);
			device.Add("RegistrationId", newRegistrationId);
			// DeviceId carries the same value as RegistrationId. OldRegistrationId is added only
			// when a previous id exists, so a first registration sends no such key.
			device.Add("DeviceId", newRegistrationId);

			if (!string.IsNullOrEmpty(oldRegistrationId))
				device.Add("OldRegistrationId", oldRegistrationId);

			var registration = new JObject();
			registration.Add("Client", client);
			registration.Add("Device", device);

			await PostJson("api/Devices/RegisterDevice", new StringContent(registration.ToString(), Encoding.UTF8, "application/json"));
		}

		#endregion

		#region Extras

		public void SetTimeOut(HttpClient _client, TimeSpan timeSpan)
		{
			try
			{
				_client.Timeout = timeSpan;
			}
			catch (Exception)
			{ }
		}

		#endregion
	}
}
