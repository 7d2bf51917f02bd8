namespace DrateRix.Tests;

[Collection(ServerCollection.Name)]
public class JobStartTests : IClassFixture<AppSession>
{
	readonly AppSession app;

	public JobStartTests(AppSession app) => this.app = app;

	// Job 1: no stored profile opens registration; a saved password signs in silently next start.
	[Fact]
	public void StoredProfileDecidesTheFirstScreen()
	{
		app.Restart(newHome: true);
		Assert.Equal("LoginPage", app.Page);
		Assert.NotNull(app.Text("VATEntry"));
		app.SignIn("marta", "Marta2024", savePassword: true);
		Assert.Equal("HomePage", app.Page);
		app.Restart();
		Assert.Equal("HomePage", app.Page);
		Assert.Equal("Marta Ferrer", app.Text("UsernameLabel"));
	}
}
