// Stand-in for the DrateRix services and the brokerage's eClient service (DESIGN.md §4).
var urls = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://localhost:5080";
DrateRix.Server.ServerApp.Start(urls).WaitForShutdown();

namespace DrateRix.Server
{
	public static class ServerApp
	{
		/// <summary>
		/// Starts the server on url (port 0 takes a free port: read it from app.Urls) with a fresh copy of the data.
		/// </summary>
		public static WebApplication Start(string url)
		{
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.WebHost.UseUrls(url);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			var app = builder.Build();
			new Backend(Path.Combine(AppContext.BaseDirectory, "data")).Map(app);
			app.StartAsync().GetAwaiter().GetResult();
			return app;
		}
	}
}
