using System;
using System.Linq;
using System.Threading.Tasks;
using DrateRix.Data;
using DrateRix.Models;
using DrateRix.Stubs;
using DrateRix.ViewModels;
using Phone = DrateRix.Stubs.Phone;

namespace DrateRix.Tests;

// Rules of the alerts, feed and claims view models (issue 4), on the phone against the server stand-in.
[Collection(ServerCollection.Name)]
public class ViewModelTests
{
	static void SignIn(string username, string password)
	{
		ServerFixture.NewHome();
		Phone.Start();
		Phone.Run("tap GoToLoginLabel");
		Phone.Run("type BrokerageEntry DEMO");
		Phone.Run("type UsernameEntry " + username);
		Phone.Run("type PasswordEntry " + password);
		Phone.Run("tap LoginButton");
	}

	[Fact]
	public async Task TappedAlertIsStoredReadAndFollowsItsActionType()
	{
		SignIn("marta", "Marta2024");
		Phone.Run("tap AlertsIcon");

		Assert.Contains("opens http://www.example.com/consejos-invierno", Phone.Run("tap Consejos para conducir en invierno."));
		Assert.Contains("opens tel:930000101", Phone.Run("tap Llámenos para revisar sus seguros."));
		var screen = Phone.Run("tap Su póliza de automóvil vence el 01/03/2025.");

		Assert.Contains("[ReceiptsPage]", screen);
		var alerts = await new DrateRixDatabase().GetAlertsAsync();
		Assert.All(new[] { 702, 704, 705 }, id => Assert.True(alerts.Single(a => a.Id == id).Read));
		var unread = alerts.Count(a => !a.Read);
		Assert.Contains($"badge: {unread}", screen);
		Assert.Contains($"ic_home_flag_{unread}.png", Phone.Run("back"));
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
		var description = "Cristal roto " + Guid.NewGuid().ToString("N");
		await database.SaveNewClaimAsync(new NewClaim { Policy = new Policy { Id = "P106" }, Date = DateTime.Today, Description = description });
		PhoneState.SetNetwork(online);
		try
		{
			var viewModel = new ClaimsViewModel(null);

			await viewModel.ExecuteLoadClaimsCommand();

			Assert.Equal(online, viewModel.Claims.Any(x => x.Description == description));
			Assert.Equal(!online, (await database.GetNewClaimsAsync()).Any(x => x.Description == description));
		}
		finally
		{
			PhoneState.SetNetwork(true);
		}
	}
}
