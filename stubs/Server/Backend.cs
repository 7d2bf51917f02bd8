// Stand-in for the DrateRix services and the brokerage's eClient service: the routes and what they keep.
using System.Net;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace DrateRix.Server
{
	class Backend
	{
		const string SessionCookie = "ECLIENTSESSION";
		const int RecordLimit = 50;
		static readonly TimeSpan PinLifetime = TimeSpan.FromMinutes(10);

		readonly object _lock = new();
		readonly JsonArray _configurations, _clients, _policies, _receipts, _claims, _requests, _offices, _phones, _products, _alerts, _news;
		readonly Dictionary<string, JsonObject> _sessions = new();
		readonly Dictionary<string, (string Password, DateTime Sent)> _registrations = new(StringComparer.OrdinalIgnoreCase);
		readonly HashSet<string> _images = new();
		readonly List<JsonObject> _devices = new();

		public Backend(string folder)
		{
			JsonArray Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(folder, name + ".json"))).AsArray();
			_configurations = Load("configurations");
			_clients = Load("clients");
			_policies = Load("policies");
			_receipts = Load("receipts");
			_claims = Load("claims");
			_requests = Load("requests");
			_offices = Load("offices");
			_phones = Load("phones");
			_products = Load("products");
			_alerts = Load("alerts");
			_news = Load("news");
		}

		#region Helpers

		static string S(JsonNode node, string key) => node?[key]?.ToString();
		static bool B(JsonNode node, string key) => node?[key]?.GetValue<bool>() == true;
		static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		static string E(string text) => WebUtility.HtmlEncode(text);
		static string Root(HttpRequest request) => $"{request.Scheme}://{request.Host}/";

		static JsonArray List(IEnumerable<JsonNode> nodes) => new(nodes.Select(x => x.DeepClone()).ToArray());

		// "~/" in the data stands for this server's own address, taken from the request.
		static IResult Json(JsonNode node, HttpRequest request) =>
			Results.Content(node.ToJsonString().Replace("\"~/", "\"" + Root(request)), "application/json; charset=utf-8");

		static IResult Html(string title, string body) =>
			Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body><h1>{E(title)}</h1>{body}</body></html>", "text/html; charset=utf-8");

		static IResult SignInPage(string code, string error) => Html("Sign in",
			(error == null ? "" : $"<p class=\"error\">{E(error)}</p>") +
			$"<form method=\"post\" action=\"/{E(code)}/eClient/Account.mvc/LogOn\"><input type=\"hidden\" name=\"ec_Company_Code\" value=\"{E(code)}\">" +
			"<input name=\"UserName\"><input name=\"Password\" type=\"password\"><button>Sign in</button></form>");

		JsonObject Configuration(string code) => _configurations.FirstOrDefault(x => Is(S(x, "CompanyCode"), code))?.AsObject();
		IEnumerable<JsonNode> OfBrokerage(JsonArray items, string code) => items.Where(x => Is(S(x, "Brokerage"), code));
		IEnumerable<JsonNode> Of(JsonArray items, JsonObject client) => items.Where(x => S(x, "ClientId") == S(client, "Id"));
		IEnumerable<JsonObject> Clients(string code) => OfBrokerage(_clients, code).Select(x => x.AsObject());

		// The client of the user name and password given to the DrateRix services, if enabled.
		JsonObject ClientByCredentials(string code, string username, string password) =>
			Clients(code).FirstOrDefault(x => Is(S(x, "Username"), username) && S(x, "Password") == password && !B(x, "Disabled"));

		void SignIn(HttpContext context, JsonObject client)
		{
			var id = Guid.NewGuid().ToString("N");
			_sessions[id] = client;
			context.Response.Cookies.Append(SessionCookie, id, new CookieOptions { Path = "/", HttpOnly = true });
		}

		JsonObject SessionClient(HttpContext context, string code) =>
			context.Request.Cookies.TryGetValue(SessionCookie, out var id) && _sessions.TryGetValue(id, out var client) && Is(S(client, "Brokerage"), code) ? client : null;

		// A data call: without a live session the answer is the sign-in page, as the eClient does.
		IResult Data(HttpContext context, string code, Func<JsonObject, JsonNode> read)
		{
			lock (_lock)
			{
				var client = SessionClient(context, code);
				if (client == null)
					return SignInPage(code, null);
				var answer = read(client);
				return answer == null ? Results.NotFound() : Json(answer, context.Request);
			}
		}

		async Task<IResult> Post(HttpContext context, string code, Func<JsonObject, JsonObject, JsonNode> write)
		{
			var body = context.Request.HasJsonContentType() ? (await JsonNode.ParseAsync(context.Request.Body))?.AsObject() : null;
			return Data(context, code, client => body == null ? null : write(client, body));
		}

		JsonObject Profile(JsonObject client) => new()
		{
			["Id"] = S(client, "Id"), ["Nif"] = S(client, "Nif"), ["Name"] = S(client, "Name"), ["Surname1"] = S(client, "Surname1"),
			["Surname2"] = S(client, "Surname2"), ["Email"] = S(client, "Email"), ["Language"] = S(client, "Language"), ["PictureGuid"] = S(client, "PictureGuid")
		};

		IEnumerable<JsonNode> Risks(JsonObject client) => Of(_policies, client).SelectMany(p => p["Risks"].AsArray().Select(r => { var risk = r.DeepClone(); risk["PolicyId"] = S(p, "Id"); return risk; }));

		static JsonNode Find(IEnumerable<JsonNode> items, string id) => items.FirstOrDefault(x => S(x, "Id") == id);

		// Only products and sub-products link to a detail page.
		static JsonNode FindProduct(IEnumerable<JsonNode> products, string id) =>
			products.Select(p => S(p, "Id") == id ? p : FindProduct(p["Products"] as JsonArray ?? new JsonArray(), id)).FirstOrDefault(p => p != null);

		// Every action with its product: the products' own actions, and the products that carry a link type themselves.
		static IEnumerable<(JsonNode Action, JsonNode Product)> Actions(IEnumerable<JsonNode> products) =>
			products.SelectMany(p => (p["Actions"] as JsonArray ?? new JsonArray()).Select(a => (a, p))
				.Concat(p["LinkType"] == null ? [] : [(p, p)])
				.Concat(Actions(p["Products"] as JsonArray ?? new JsonArray())));

		#endregion

		public void Map(WebApplication app)
		{
			MapDrateRixServices(app);
			MapAccount(app);
			MapPages(app);
			MapData(app);
		}

		#region DrateRix services

		void MapDrateRixServices(WebApplication app)
		{
			app.MapGet("/api/Configurations/GetConfigurationByCode/{code}", (string code, HttpRequest r) =>
			{
				var configuration = Configuration(code);
				return configuration == null ? Results.NotFound() : Json(configuration, r);
			});
			app.MapGet("/api/Offices/GetOffices/{code}", (string code, HttpRequest r) => Json(List(OfBrokerage(_offices, code)), r));
			app.MapGet("/api/Phones/GetPhones/{code}", (string code, HttpRequest r) => Json(List(OfBrokerage(_phones, code)), r));
			app.MapGet("/api/Products/GetProducts/{code}", (string code, HttpRequest r) => Json(List(OfBrokerage(_products, code)), r));

			app.MapGet("/api/Alerts/GetAlerts", (string companyCode, string username, string password, HttpRequest r) =>
			{
				lock (_lock)
				{
					var client = ClientByCredentials(companyCode, username, password);
					return client == null ? Results.Unauthorized() : Json(List(Of(_alerts, client)), r);
				}
			});
			app.MapPost("/api/Alerts/ResetAlertsCount", (string companyCode, string username, string password) =>
			{
				lock (_lock)
				{
					// The count only feeds the push badge, which no one sends here.
					return ClientByCredentials(companyCode, username, password) == null ? Results.Unauthorized() : Results.Ok(0);
				}
			});
			app.MapPost("/api/Devices/RegisterDevice", async (HttpRequest r) =>
			{
				var registration = (await JsonNode.ParseAsync(r.Body)).AsObject();
				var user = registration["Client"];
				var device = registration["Device"].AsObject();
				lock (_lock)
				{
					if (ClientByCredentials(S(user, "CompanyCode"), S(user, "UserName"), S(user, "Password")) == null)
						return Results.Unauthorized();
					_devices.RemoveAll(x => S(x["Device"], "RegistrationId") == S(device, "RegistrationId") || (S(device, "OldRegistrationId") != null && S(x["Device"], "RegistrationId") == S(device, "OldRegistrationId")));
					_devices.Add(registration);
					return Results.Ok(_devices.Count);
				}
			});
		}

		#endregion

		#region eClient: sign-in, registration and PIN

		void MapAccount(WebApplication app)
		{
			const string account = "/{code}/eClient/Account.mvc/";

			app.MapPost(account + "LogOn", async (string code, HttpContext c) =>
			{
				var form = await c.Request.ReadFormAsync();
				lock (_lock)
				{
					var client = Clients(code).FirstOrDefault(x => Is(S(x, "Username"), form["UserName"]) && S(x, "Password") == form["Password"]);
					if (client == null || !Is(form["ec_Company_Code"], code))
						return SignInPage(code, "The user name or the password is not correct.");
					if (B(client, "Disabled"))
						return Results.Text("ClientInvalid");
					SignIn(c, client);
					return Results.Redirect(B(client, "MustChangePassword") ? $"/{code}/eClient/ChangePassword.mvc/ChangePassword/?isRequired=True" : $"/{code}/eClient/Home.mvc/Index");
				}
			});

			// Codes as MsgPage reads them: 3 already registered, 4 unknown VAT, 6 several clients, 7 no valid e-mail.
			app.MapPost(account + "AutoRegister", async (string code, HttpContext c) =>
			{
				var form = await c.Request.ReadFormAsync();
				lock (_lock)
				{
					var matches = Clients(code).Where(x => Is(S(x, "Nif"), form["Vat"])).ToList();
					var answer = matches.Count == 0 ? "4" : matches.Count > 1 ? "6" : S(matches[0], "Username") != null ? "3" : string.IsNullOrEmpty(S(matches[0], "Email")) ? "7" : null;
					if (answer != null)
						return Results.Text(answer);
					// The PIN goes to the client by e-mail: here it is the one in the data.
					_registrations[code + "/" + S(matches[0], "Nif")] = (form["Password"], DateTime.UtcNow);
					return Results.Redirect($"/{code}/eClient/Account.mvc/ValidatePin");
				}
			});

			// Codes as MsgPage reads them: 1 wrong PIN, 2 PIN expired.
			app.MapPost(account + "ValidatePin", async (string code, HttpContext c) =>
			{
				var form = await c.Request.ReadFormAsync();
				var key = code + "/" + form["Vat"];
				lock (_lock)
				{
					var client = Clients(code).FirstOrDefault(x => Is(S(x, "Nif"), form["Vat"]));
					if (!_registrations.TryGetValue(key, out var registration) || registration.Password != form["Password"] || S(client, "Pin") != form["Pin"])
						return Results.Text("1");
					_registrations.Remove(key);
					if (DateTime.UtcNow - registration.Sent > PinLifetime)
						return Results.Text("2");
					client["Username"] = S(client, "Nif");
					client["Password"] = registration.Password;
					SignIn(c, client);
					return Results.Redirect($"/{code}/eClient/Home.mvc/Index");
				}
			});

			app.MapGet(account + "LoginLimits", (string ec_Culture, string ec_Company_Code, HttpRequest r) =>
			{
				var limits = Configuration(ec_Company_Code)?["Login"];
				if (limits == null)
					return Json(new JsonObject { ["Success"] = false }, r);
				var answer = limits.DeepClone();
				answer["Success"] = true;
				answer["Resource"] = S(limits["Resource"], (ec_Culture ?? "").Split('-')[0].ToLowerInvariant()) ?? S(limits["Resource"], "en");
				answer["BrokerEntry"] = S(Configuration(ec_Company_Code), "CompanyCode");
				return Json(answer, r);
			});
		}

		#endregion

		#region eClient and brokerage web pages, news feed

		void MapPages(WebApplication app)
		{
			app.MapGet("/{code}/eClient/ChangePassword.mvc/ChangePassword", (string code, HttpContext c) =>
			{
				JsonObject client;
				lock (_lock)
					client = SessionClient(c, code);
				return Html("Change password",
					(client == null ? "" : $"<p id=\"user\">{E(S(client, "Name"))} {E(S(client, "Surname1"))} ({E(S(client, "Username"))})</p>") +
					$"<form method=\"post\"><input name=\"OldPassword\" type=\"password\"><input name=\"NewPassword\" type=\"password\"><input name=\"ConfirmPassword\" type=\"password\"><button>Change</button></form>");
			});

			app.MapGet("/{code}/eClient/RememberPassword.mvc/RememberPassword", (string code) => Html("Remember password",
				$"<p>{E(S(Configuration(code), "Name"))}</p><form method=\"post\"><input name=\"Vat\"><button>Send</button></form>"));

			app.MapGet("/{code}/eClient/Products.mvc/Detail/{id}", (string code, string id) =>
			{
				var product = FindProduct(OfBrokerage(_products, code), id);
				return product == null ? Results.NotFound() : Html(S(product, "Title"), $"<p>{E(S(product, "Description"))}</p>");
			});

			// The eClient's action page, on the fixed host the app's product actions name (reached through http_proxy).
			app.MapGet("/eClient", (string id) =>
			{
				var (action, product) = Actions(_products).FirstOrDefault(x => S(x.Action, "Id") == id);
				return action == null ? Results.NotFound() : Html(S(action, "Title"),
					$"<p>{E(S(product, "Title"))}</p><p>Link type {E(S(action, "LinkType"))}: {E(S(action, "LinkValue"))}</p>");
			});

			app.MapGet("/{code}/news.rss", (string code, HttpRequest r) =>
			{
				var items = OfBrokerage(_news, code).Select((n, i) => new XElement("item",
					new XElement("title", S(n, "Title")),
					new XElement("link", $"{Root(r)}{code}/news/{i + 1}"),
					new XElement("description", S(n, "Description"))));
				var rss = new XElement("rss", new XAttribute("version", "2.0"), new XElement("channel", new XElement("title", S(Configuration(code), "Name")), items));
				return Results.Content(rss.ToString(), "application/rss+xml; charset=utf-8");
			});
			app.MapGet("/{code}/news/{number:int}", (string code, int number) =>
			{
				var item = OfBrokerage(_news, code).ElementAtOrDefault(number - 1);
				return item == null ? Results.NotFound() : Html(S(item, "Title"), $"<p>{E(S(item, "Description"))}</p>");
			});
		}

		#endregion

		#region eClient data

		void MapData(WebApplication app)
		{
			const string api = "/{code}/eClient/api/";

			app.MapGet(api + "Profile", (string code, HttpContext c) => Data(c, code, Profile));
			app.MapPost(api + "Profile", (string code, HttpContext c) => Post(c, code, (client, profile) =>
			{
				foreach (var key in new[] { "Name", "Surname1", "Surname2", "Email", "Language", "PictureGuid" })
					client[key] = S(profile, key);
				return Profile(client);
			}));

			app.MapGet(api + "Offices", (string code, HttpContext c) => Data(c, code, _ => List(OfBrokerage(_offices, code))));
			app.MapGet(api + "Phones", (string code, HttpContext c) => Data(c, code, _ => List(OfBrokerage(_phones, code))));
			app.MapGet(api + "Products", (string code, HttpContext c) => Data(c, code, _ => List(OfBrokerage(_products, code))));

			app.MapGet(api + "Policies", (string code, string search, string holder, bool? limit, HttpContext c) => Data(c, code, client =>
			{
				var policies = Of(_policies, client).Where(p =>
					(string.IsNullOrEmpty(search) || new[] { "PolicyNumber", "InsuredRisk", "Company", "Product", "RamoName", "PolicyHolderName" }.Any(k => S(p, k)?.Contains(search, StringComparison.OrdinalIgnoreCase) == true))
					&& (string.IsNullOrEmpty(holder) || Is(S(p, "PolicyHolderName"), holder)));
				return List(limit == true ? policies.Take(RecordLimit) : policies);
			}));
			app.MapGet(api + "Policies/{id}", (string code, string id, HttpContext c) => Data(c, code, client => Find(Of(_policies, client), id)));
			app.MapGet(api + "Policies/{id}/Risks", (string code, string id, HttpContext c) => Data(c, code, client => List(Risks(client).Where(r => S(r, "PolicyId") == id))));
			app.MapGet(api + "Risks/{id}/Coverages", (string code, string id, HttpContext c) => Data(c, code, client => Find(Risks(client), id)?["Coverages"]));

			app.MapGet(api + "Receipts", (string code, HttpContext c) => Data(c, code, client => List(Of(_receipts, client).Where(x => S(x, "Status") == "1"))));
			app.MapGet(api + "Receipts/{id}", (string code, string id, HttpContext c) => Data(c, code, client => Find(Of(_receipts, client), id)));
			app.MapGet(api + "Policies/{id}/Receipts", (string code, string id, HttpContext c) => Data(c, code, client => List(Of(_receipts, client).Where(x => S(x, "PolicyId") == id))));

			app.MapGet(api + "Claims", (string code, HttpContext c) => Data(c, code, client => List(Of(_claims, client).Where(x => S(x, "Status") != "3"))));
			app.MapGet(api + "Claims/{id}", (string code, string id, HttpContext c) => Data(c, code, client => Find(Of(_claims, client), id)));
			app.MapGet(api + "Policies/{id}/Claims", (string code, string id, HttpContext c) => Data(c, code, client => List(Of(_claims, client).Where(x => S(x, "PolicyId") == id))));

			app.MapGet(api + "Requests", (string code, bool? onlyPending, HttpContext c) => Data(c, code, client =>
				List(Of(_requests, client).Where(x => onlyPending != true || S(x, "Status") == "1"))));
			app.MapPost(api + "Requests", (string code, HttpContext c) => Post(c, code, (client, request) =>
			{
				request["ClientId"] = S(client, "Id");
				request["Status"] = 1;
				request["Date"] ??= DateTime.Now;
				_requests.Add(request);
				return request;
			}));

			app.MapPost(api + "Images", async (string code, HttpContext c) =>
			{
				var file = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync()).Files["file"] : null;
				return Data(c, code, _ =>
				{
					if (file == null)
						return null;
					var guid = Guid.NewGuid().ToString();
					_images.Add(guid);
					return JsonValue.Create(guid);
				});
			});

			// A declared claim is kept and listed among the opened claims as pending delivery.
			app.MapPost(api + "NewClaims", (string code, HttpContext c) => Post(c, code, (client, newClaim) =>
			{
				var guids = new[] { "DamagesGuids", "EnvironmentGuids", "ReportGuids", "OtherGuids" }.SelectMany(k => newClaim[k] as JsonArray ?? new JsonArray()).Select(x => x?.ToString());
				var policy = Of(_policies, client).FirstOrDefault(p => S(p, "Id") == S(newClaim, "PolicyId"));
				if (policy == null || !guids.All(g => g != null && _images.Contains(g)))
					return null;
				var claim = new JsonObject
				{
					["ClientId"] = S(client, "Id"), ["PolicyId"] = S(policy, "Id"), ["Id"] = "W" + (_claims.Count + 1), ["Status"] = 1,
					["InsuredRisk"] = S(newClaim, "RiskName") ?? S(policy, "InsuredRisk"), ["Company"] = S(policy, "Company"), ["PolicyNumber"] = S(policy, "PolicyNumber"),
					["Date"] = S(newClaim, "Date"), ["Description"] = S(newClaim, "Description"),
					["Location"] = string.Join(", ", new[] { S(newClaim, "Address"), S(newClaim, "ZipCode"), S(newClaim, "City") }.Where(x => !string.IsNullOrEmpty(x))),
					["PolicyHolderName"] = S(policy, "PolicyHolderName"), ["PolicyHolderVAT"] = S(policy, "PolicyHolderVAT"),
					["PolicyHolderAddress"] = S(policy, "PolicyHolderAddress"), ["PolicyHolderCity"] = S(policy, "PolicyHolderCity")
				};
				_claims.Add(claim);
				return claim;
			}));
		}

		#endregion
	}
}
