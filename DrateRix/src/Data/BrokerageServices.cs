/*
 * Talks to the eClient HTTP service under a base URL given at construction. Every call goes
 * through Send, which copies cookies from the container shared by all instances into a Cookie
 * header and stores any Set-Cookie replies back into it, so a Login must run before the data calls
 * to set up the session. Get yields an empty string on a non-success status, which each getter
 * turns into an empty sequence, null or a failed LoginLimits result. Post throws instead. The
 * account form posts report redirects as short strings rather than following them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DrateRix.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace DrateRix.Data
{
	/// <summary>
	/// Client of the brokerage's eClient service. All instances share one cookie session; redirects are
	/// not followed, so a sign-in answers "302". Without a live session a data call gets the HTML sign-in
	/// page, and reading it as JSON throws JsonReaderException.
	/// </summary>
	public class BrokerageServices
	{
		/// <summary>
		/// The handler's own cookie handling is off, so the shared container below is the only
		/// session store. With redirects off, a 302 reaches PostForm instead of being followed.
		/// </summary>
		static readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });
		/// <summary>
		/// Static and not readonly: ResetCookies swaps it for every instance at once.
		/// </summary>
		static CookieContainer _cookies = new CookieContainer();

		private readonly Uri _baseUri;

		#region Constructors

		public BrokerageServices(string servicesUrl)
		{
			_baseUri = new Uri(servicesUrl);
		}

		#endregion

		#region Cookies

		public CookieCollection GetCookies()
		{
			// Returns only the cookies that the container would send to the base address.
			return _cookies.GetCookies(_baseUri);
		}

		public void ResetCookies()
		{
			// After this, data calls carry no cookie until the next sign-in reply stores new ones.
			_cookies = new CookieContainer();
		}

		#endregion

		#region Http

		private async Task<HttpResponseMessage> Send(HttpMethod method, string uri, HttpContent data = null)
		{
			var address = new Uri(_baseUri, uri);
			var request = new HttpRequestMessage(method, address) { Content = data };
			// The header is built per request from the container because UseCookies is off. An
			// empty header is not added.
			var cookieHeader = _cookies.GetCookieHeader(address);
			if (!string.IsNullOrEmpty(cookieHeader))
			{
				request.Headers.Add("Cookie", cookieHeader);
			}

			HttpResponseMessage result = await _client.SendAsync(request);
			IEnumerable<string> setCookies;
			// Each Set-Cookie header is stored against the request address, so cookies from a
			// sign-in reply go out with later calls to matching paths.
			if (result.Headers.TryGetValues("Set-Cookie", out setCookies))
			{
				foreach (var setCookie in setCookies)
				{
					_cookies.SetCookies(address, setCookie);
				}
			}
			return result;
		}

		private async Task<string> Get(string uri, params object[] args)
		{
			// The path is a composite format string. Callers escape the string values first, so a
			// "&" or "/" in an id cannot split the query or path.
			HttpResponseMessage result = await Send(HttpMethod.Get, string.Format(uri, args));
			if (result.IsSuccessStatusCode)
			{
				return await result.Content.ReadAsStringAsync();
			}
			// A non-success status gives an empty string rather than an exception, and every
			// caller reads that as no data.
			return string.Empty;
		}

		private async Task<string> Post(string uri, HttpContent data)
		{
			HttpResponseMessage result = await Send(HttpMethod.Post, uri, data);
			// Unlike Get, a failed status throws HttpRequestException, so posting callers see the
			// failure.
			result.EnsureSuccessStatusCode();
			return await result.Content.ReadAsStringAsync();
		}

		private async Task<T> PostJson<T>(string uri, string json)
		{
			// The reply body is parsed as T even when the caller discards the result, so a reply
			// that is not JSON still throws.
			return JsonConvert.DeserializeObject<T>(await Post(uri, new StringContent(json, Encoding.UTF8, "application/json")));
		}

		/// <summary>
		/// A form post of the account pages: "302" when it redirects ("ChangePassword" when it redirects
		/// to that page), else the body the page answers.
		/// </summary>
		private async Task<string> PostForm(string uri, params string[] fields)
		{
			var form = new List<KeyValuePair<string, string>>();
			// Fields come as name, value pairs: ("UserName", "u1", "Password", "p") gives two form
			// entries, so the array must hold an even count. A null value is sent as an empty
			// string.
			for (int i = 0; i < fields.Length; i += 2)
			{
				form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1] ?? string.Empty));
			}

			HttpResponseMessage result = await Send(HttpMethod.Post, uri, new FormUrlEncodedContent(form));
			// Only 302 counts as a redirect here. Any other status, successful or not, returns its
			// body.
			if (result.StatusCode == HttpStatusCode.Redirect)
			{
				// The Location header picks the word: a target containing "ChangePassword" gives
				// "ChangePassword", and any other or missing target gives "302".
				return result.Headers.Location != null && result.Headers.Location.OriginalString.Contains("ChangePassword") ? "ChangePassword" : "302";
			}
			return await result.Content.ReadAsStringAsync();
		}

		private static string EscapeQueryValue(string value)
		{
			// Null becomes an empty value. Otherwise reserved characters are percent-encoded, so
			// "a b/c" becomes "a%20b%2Fc".
			return value == null ? string.Empty : Uri.EscapeDataString(value);
		}

		#endregion

		#region Account

		public async Task<string> Login(string company, string username, string password, string language)
		{
			// Send stores the session cookie that the reply sets, so later data calls are signed
			// in.
			return await PostForm("eClient/Account.mvc/LogOn", "ec_Company_Code", company, "UserName", username, "Password", password, "ec_Culture", language);
		}

		public async Task<string> AutoRegister(string company, string vat, string password, string culture)
		{
			return await PostForm("eClient/Account.mvc/AutoRegister", "ec_Company_Code", company, "Vat", vat, "Password", password, "ec_Culture", culture);
		}

		public async Task<string> AutoLoginPinValidation(string brokerageEntry, string password, string vat, string pin, string culture)
		{
			return await PostForm("eClient/Account.mvc/ValidatePin", "ec_Company_Code", brokerageEntry, "Vat", vat, "Password", password, "Pin", pin, "ec_Culture", culture);
		}

		public async Task<LimitacionesLogin> GetLimitacionesLogin(string culture, string company)
		{
			var json = await Get("eClient/Account.mvc/LoginLimits?ec_Culture={0}&ec_Company_Code={1}", EscapeQueryValue(culture), EscapeQueryValue(company));
			if (string.IsNullOrEmpty(json))
			{
				// An error status yields Success = false instead of an exception or null.
				return new LimitacionesLogin { Success = false };
			}
			return JsonConvert.DeserializeObject<LimitacionesLogin>(json);
		}

		#endregion

		#region Profile

		public async Task<Profile> GetProfileAsync()
		{
			var json = await Get("eClient/api/Profile");
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			return JsonConvert.DeserializeObject<Profile>(json);
		}

		/// <summary>
		/// Sends the profile unless the stored one already holds the same brokerage fields.
		/// </summary>
		public async Task PostProfileAsync(Profile profileDb, Profile profile)
		{
			// Only these six fields are compared and sent. A null stored profile always posts, and
			// profile itself must not be null.
			if (profileDb != null && profileDb.Name == profile.Name && profileDb.Surname1 == profile.Surname1 && profileDb.Surname2 == profile.Surname2
				&& profileDb.Email == profile.Email && profileDb.Language == profile.Language && profileDb.PictureGuid == profile.PictureGuid)
			{
				return;
			}

			var data = new JObject
			{
				{ "Name", profile.Name }, { "Surname1", profile.Surname1 }, { "Surname2", profile.Surname2 },
				{ "Email", profile.Email }, { "Language", profile.Language }, { "PictureGuid", profile.PictureGuid }
			};
			// The reply is parsed as a Profile but not kept. The stored copy is not updated here.
			await PostJson<Profile>("eClient/api/Profile", data.ToString());
		}

		#endregion

		#region Offices, Phones and Products

		public async Task<IEnumerable<Office>> GetOfficesAsync()
		{
			var json = await Get("eClient/api/Offices");
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Office>();
			}
			return JsonConvert.DeserializeObject<Office[]>(json);
		}

		public async Task<IEnumerable<Phone>> GetPhonesAsync()
		{
			var json = await Get("eClient/api/Phones");
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Phone>();
			}
			return JsonConvert.DeserializeObject<Phone[]>(json);
		}

		public async Task<IEnumerable<Product>> GetProductsAsync()
		{
			var json = await Get("eClient/api/Products");
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Product>();
			}
			return JsonConvert.DeserializeObject<Product[]>(json);
		}

		#endregion

		#region Policies

		public async Task<IEnumerable<Policy>> GetPendingPoliciesAsync(string buscar, string tomador, bool conLimiteRegistrosEnPeticion)
		{
			// The bool is formatted into the query as "True" or "False".
			var json = await Get("eClient/api/Policies?search={0}&holder={1}&limit={2}", EscapeQueryValue(buscar), EscapeQueryValue(tomador), conLimiteRegistrosEnPeticion);
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Policy>();
			}
			return JsonConvert.DeserializeObject<Policy[]>(json);
		}

		public async Task<Policy> GetPolicyAsync(string id)
		{
			var json = await Get("eClient/api/Policies/{0}", EscapeQueryValue(id));
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			return JsonConvert.DeserializeObject<Policy>(json);
		}

		public async Task<IEnumerable<PolicyRisk>> GetPolicyRisksAsync(string policyId)
		{
			var json = await Get("eClient/api/Policies/{0}/Risks", EscapeQueryValue(policyId));
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<PolicyRisk>();
			}
			return JsonConvert.DeserializeObject<PolicyRisk[]>(json);
		}

		public async Task<IEnumerable<PolicyRiskCoverage>> GetPolicyRiskCoveragesAsync(string policyRiskId)
		{
			var json = await Get("eClient/api/Risks/{0}/Coverages", EscapeQueryValue(policyRiskId));
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<PolicyRiskCoverage>();
			}
			return JsonConvert.DeserializeObject<PolicyRiskCoverage[]>(json);
		}

		#endregion

		#region Receipts

		public async Task<IEnumerable<Receipt>> GetPendingReceiptsAsync()
		{
			var json = await Get("eClient/api/Receipts");
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Receipt>();
			}
			return JsonConvert.DeserializeObject<Receipt[]>(json);
		}

		public async Task<IEnumerable<Receipt>> GetReceiptsFromPolicyAsync(string policyId)
		{
			var json = await Get("eClient/api/Policies/{0}/Receipts", EscapeQueryValue(policyId));
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Receipt>();
			}
			return JsonConvert.DeserializeObject<Receipt[]>(json);
		}

		public async Task<Receipt> GetReceiptAsync(string id)
		{
			var json = await Get("eClient/api/Receipts/{0}", EscapeQueryValue(id));
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			return JsonConvert.DeserializeObject<Receipt>(json);
		}

		#endregion

		#region Claims

		public async Task<IEnumerable<Claim>> GetOpenedClaimsAsync()
		{
			var json = await Get("eClient/api/Claims");
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Claim>();
			}
			return JsonConvert.DeserializeObject<Claim[]>(json);
		}

		public async Task<IEnumerable<Claim>> GetClaimsFromPolicyAsync(string policyId)
		{
			var json = await Get("eClient/api/Policies/{0}/Claims", EscapeQueryValue(policyId));
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Claim>();
			}
			return JsonConvert.DeserializeObject<Claim[]>(json);
		}

		public async Task<Claim> GetClaimAsync(string id)
		{
			var json = await Get("eClient/api/Claims/{0}", EscapeQueryValue(id));
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			return JsonConvert.DeserializeObject<Claim>(json);
		}

		#endregion

		#region Requests

		public async Task<IEnumerable<Request>> GetRequestsAsync(bool onlyPending = false)
		{
			// As in the policies query, the bool goes out as "True" or "False".
			var json = await Get("eClient/api/Requests?onlyPending={0}", onlyPending);
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<Request>();
			}
			return JsonConvert.DeserializeObject<Request[]>(json);
		}

		public async Task PostChangeRequestAsync(Request request)
		{
			await PostJson<Request>("eClient/api/Requests", JsonConvert.SerializeObject(request));
		}

		#endregion

		#region Uploads

		public async Task<string> PostImageAsync(Stream stream, string fileName)
		{
			var content = new MultipartFormDataContent();
			// Only the file name part of the path is sent, so "/tmp/a/photo.jpg" goes as
			// "photo.jpg".
			content.Add(new StreamContent(stream), "file", Path.GetFileName(fileName));
			// The reply body must be a JSON string literal, and its value is returned.
			return JsonConvert.DeserializeObject<string>(await Post("eClient/api/Images", content));
		}

		public async Task PostNewClaimAsync(NewClaim newClaim, IEnumerable<string> damagesGuids, IEnumerable<string> environmentGuids, IEnumerable<string> reportGuids, IEnumerable<string> otherGuids)
		{
			// The claim's own properties are serialized first, then four arrays of image Guids are
			// added beside them.
			var data = JObject.FromObject(newClaim);
			data.Add("DamagesGuids", new JArray(damagesGuids));
			data.Add("EnvironmentGuids", new JArray(environmentGuids));
			data.Add("ReportGuids", new JArray(reportGuids));
			data.Add("OtherGuids", new JArray(otherGuids));
			await PostJson<Claim>("eClient/api/NewClaims", data.ToString());
		}

		#endregion
	}
}
