/*
 * Tests the alerts, feed and claims view models on the phone against the server fixture shared by
 * the collection. Each test first restarts the shared AppSession on a fresh HOME and signs in, so
 * it starts from an empty store. It then either drives screens through text commands to app.Do or
 * calls a view model directly, and checks the result against the local database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DrateRix.Data;
using DrateRix.Models;
using DrateRix.Stubs;
using DrateRix.ViewModels;

namespace DrateRix.Tests;

// Rules of the alerts, feed and claims view models (issue 4), on the phone against the server stand-in.
[Collection(ServerCollection.Name)]
public class ViewModelTests : IClassFixture<AppSession>
{
	readonly AppSession app;

	public ViewModelTests(AppSession app) => this.app = app;

	void SignIn(string username, string password)
	{
		// A new HOME empties the store and settings, so alerts or claims saved by an earlier test
		// cannot affect this one.
		app.Restart(newHome: true);
		app.SignIn(username, password);
	}

	[Fact]
	public async Task TappedAlertIsStoredReadAndFollowsItsActionType()
	{
		SignIn("marta", "Marta2024");
		app.Do("tap AlertsIcon");

		Assert.Contains("opens http://www.example.com/consejos-invierno", app.Do("tap Consejos para conducir en invierno."));
		Assert.Contains("opens tel:930000101", app.Do("tap Llámenos para revisar sus seguros."));
		var screen = app.Do("tap Su póliza de automóvil vence el 01/03/2025.");

		Assert.Contains("[ReceiptsPage]", screen);
		var alerts = await new DrateRixDatabase().GetAlertsAsync();
		Assert.All(new[] { 702, 704, 705 }, id => Assert.True(alerts.Single(a => a.Id == id).Read));
		// The unread count is read from the store, so the badge and icon must match it; for
		// example, 3 unread expects "badge: 3" and ic_home_flag_3.png.
		var unread = alerts.Count(a => !a.Read);
		Assert.Contains($"badge: {unread}", screen);
		Assert.Contains($"ic_home_flag_{unread}.png", app.Do("back"));
	}

	[Fact]
	public async Task FeedItemsAreTheItemsOfTheBrokeragesRss()
	{
		SignIn("marta", "Marta2024");
		var viewModel = new FeedViewModel();

		await viewModel.ExecuteLoadItemsCommand();

		Assert.Equal(new[] { "Nueva oficina en Girona", "Revise su seguro de hogar" }, viewModel.FeedItems.Select(x => x.Title));
		Assert.Equal("Abrimos una nueva oficina en la Plaça de la Independència.", viewModel.FeedItems[0].Description);
		Assert.EndsWith("/DEMO/news/2", viewModel.FeedItems[1].Link);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public async Task StoredNewClaimsAreSentBeforeLoadingOnlyWhenOnline(bool online)
	{
		SignIn("nuria", "Nuria2024");
		var database = new DrateRixDatabase();
		// The random suffix makes the claim unique, so claims from other runs on the server cannot
		// match it.
		var description = "Cristal roto " + Guid.NewGuid().ToString("N");
		await database.SaveNewClaimAsync(new NewClaim { Policy = new Policy { Id = "P106" }, Date = DateTime.Today, Description = description });
		PhoneState.SetNetwork(online);
		try
		{
			var viewModel = new ClaimsViewModel(null);

			await viewModel.ExecuteLoadClaimsCommand();

			// When online, the stored claim is sent and appears in the loaded list. When offline,
			// it stays among the stored new claims.
			Assert.Equal(online, viewModel.Claims.Any(x => x.Description == description));
			Assert.Equal(!online, (await database.GetNewClaimsAsync()).Any(x => x.Description == description));
		}
		finally
		{
			// This runs in finally, so the network is restored even when an assertion fails.
			PhoneState.SetNetwork(true);
		}
	}
}
