/*
 * Lists policies; in new-claim mode a tapped policy starts a new claim, and otherwise it opens the
 * policy's tabbed view. Filtering by the search text and the policy-holder picker replaces
 * BindingContext with a new PoliciesViewModel and runs its load command, so the ViewModel property
 * always refers to the latest one. UpdateSearchCompanyPicker fills the picker on a background task
 * the first time the page appears with no policies. It builds distinct holder names from
 * allPolices, a cache that is either copied from the list on the first keystroke or fetched as
 * pending policies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Toasts;
using DrateRix.Data;
using DrateRix.Helpers;
using DrateRix.Resources;
using DrateRix.ViewModels;
using Xamarin.Forms;

namespace DrateRix.Views
{
	public partial class PoliciesPage : ContentPage
	{
		/// <summary>
		/// Picker entries, with the "all" entry at index 0; they come from the cached policies, the
		/// single offline entry, or the view model's Tomadores.
		/// </summary>
		IEnumerable<Models.ElementoDesplegable> tomadores;

		/// <summary>
		/// Cache of policies used to build the holder list; once it holds items it is not replaced
		/// here, so later filtered loads do not shrink the holder list.
		/// </summary>
		List<Models.Policy> allPolices
        {
			get;
			set;
		}

		public PoliciesPage(bool newClaimMode)
		{
			InitializeComponent();

			StackLayoutGridFilterPolicies.IsVisible = ConstantsBroker.showFilterPolizasCalvelio;

			// Starts with the search bar's current text and an empty holder filter.
			BindingContext = new PoliciesViewModel(newClaimMode, buscaSearchBar.Text, string.Empty);

			if (!newClaimMode)
			{
				listView.Header = null;
				listView.HeaderTemplate = null;
			}

			listView.ItemTapped += (sender, args) =>
            {
				if (listView.SelectedItem == null)
                {
					return;
                }
				var policy = listView.SelectedItem as Models.Policy;

				if (!ViewModel.NewClaimMode)
				{
					Navigation.PushAsync(new PolicyTabbedView(policy));
				}
				else
				{
					// The claim is dated now for the tapped policy, and this page is removed from
					// the stack, so going back from the description page skips the policy list.
					var newClaim = new Models.NewClaim
					{
						Policy = policy,
						Date = DateTime.Now
					};

					Navigation.PushAsync(new NewClaimDescriptionPage(new NewClaimViewModel(newClaim)));
					Navigation.RemovePage(this);
				}

				listView.SelectedItem = null;
			};

			buscaSearchBar.TextChanged += Busca_TextChanged;
		}

		void Busca_TextChanged(object sender, TextChangedEventArgs e)
        {
			// The first keystroke copies the listed policies into allPolices before filtering
			// changes the list; if the list is empty the cache stays empty, and a later keystroke
			// tries again.
			if (allPolices == null || allPolices.Count == 0)
			{ 
				if (listView.ItemsSource.OfType<Models.Policy>().Count() > 0)
				{
					allPolices = listView.ItemsSource.OfType<Models.Policy>().ToList();
				}
			}

			Listar(buscaSearchBar.Text);
		}

		// after search bar changes, list is filtered again
		public void Listar(string filtro="")
		{
			// Filtering is skipped while a load runs, so a change made during a load is applied
			// only on the next change.
			if (ViewModel == null || ViewModel.IsBusy)
			{
				return;
			}

			var tomadorSelected = string.Empty;
			// Index 0 is the "all" entry, so only a later index sets a holder filter; the "..." is
			// stripped, so a 28-character name is passed as its first 24 characters.
			if (searchCompanyPicker.SelectedIndex > 0)
                tomadorSelected = searchCompanyPicker.Items[searchCompanyPicker.SelectedIndex].ToString().Replace("...","");

			// Each filter replaces the view model, handing on its claim mode.
			BindingContext = new PoliciesViewModel(ViewModel.NewClaimMode, buscaSearchBar.Text, tomadorSelected);
			ViewModel.LoadPoliciesCommand.Execute(null);
		}

		PoliciesViewModel ViewModel
		{
			get { return BindingContext as PoliciesViewModel; }
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			StackLayoutGridFilterPolicies.IsVisible = ConstantsBroker.showFilterPolizasCalvelio;
			// Google Analytics support
			GAService.TrackPage(GetType().Name);

			// The policies are loaded only when the list is empty; coming back with policies
			// already shown keeps the current list and filter.
			if (ViewModel == null || ViewModel.IsBusy || ViewModel.Policies.Count > 0)
			{
				return;
			}

			// Filling the picker is not awaited and overlaps the policy load on the next line.
			Task.Run(UpdateSearchCompanyPicker);

			ViewModel.LoadPoliciesCommand.Execute(null);
		}

		void SearchContent_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		public async Task UpdateSearchCompanyPicker()
		{
			if (ConstantsBroker.showFilterPolizasCalvelio == true)
			{
				try
				{
					// When offline, the picker offers only the "all" entry, whose Id is empty.
					if (App.CurrentApp.IsOffline == true)
					{
						tomadores = new List<Models.ElementoDesplegable>()
						{
							new Models.ElementoDesplegable()
							{
									Key = AppResources.AllTomadores,
									Description = AppResources.AllTomadores,
									Id = ""
							},
						};
					}
					else
					{
						var dataService = new DrateRixServices(Constants.DrateRixServicesUrl);

						// obtenemos los datos de la configuración
						var configuration =
							Task.Run(async () => await dataService.GetConfigurationAsync(ConstantsBroker.brokerageEntry)).Result;

	                    if (App.CurrentApp.Configuration != null)
	                    {
	                        var listaTomadores = new List<Models.ElementoDesplegable>();

	                        // Without a cache, all pending policies are fetched with empty filters
	                        // and stored.
	                        if (this.allPolices == null)
	                        {
	                            allPolices = new List<Models.Policy>();

	                            IEnumerable<Models.Policy> polizas = await new Services().GetPendingPoliciesAsync(
	                                string.Empty, string.Empty, false);
	                            foreach (var poliza in polizas)
	                            {
	                                allPolices.Add(poliza);
	                            }
	                        }

	                        if (allPolices != null)
	                        {
	                            // Holder names are de-duplicated without regard to case, keeping
	                            // the first spelling seen; Ids count up from "1" in first-seen
	                            // order and keep those numbers after the sort, so "Bo", "ana",
	                            // "Ana" gives Bo(1), ana(2), sorted as ana, Bo.
	                            int x = 1;
	                            foreach (var poliza in allPolices)
	                            {
	                                if (listaTomadores.Exists(t => t.Key.ToLowerInvariant() ==
	                                                               poliza.PolicyHolderName.ToLowerInvariant()) == false)
	                                    listaTomadores.Add(new Models.ElementoDesplegable()
	                                    {
	                                        Key = poliza.PolicyHolderName,
	                                        Description = poliza.PolicyHolderName,
	                                        Id = Convert.ToString(x++)
	                                    });
	                            }

	                            listaTomadores = listaTomadores.OrderBy(e => e.Description).ToList();
	                        }

	                        // The "all" entry is inserted after sorting so it stays at index 0,
	                        // which Listar treats as no filter.
	                        listaTomadores.Insert(0, new Models.ElementoDesplegable
	                        {
	                            Key = AppResources.AllTomadores,
	                            Description = AppResources.AllTomadores,
	                            Id = ""
	                        });

	                        tomadores = listaTomadores;
	                    }
					}
                }
				catch (Exception)
				{
					// Any exception here shows the load-companies alert on the main thread, and
					// tomadores keeps its earlier value.
					await Device.InvokeOnMainThreadAsync(() => DisplayAlert(AppResources.ErrorTitle, AppResources.ServerRequestTimeout_LoadEmpresas, AppResources.OKButton));
				}

				// The picker is refilled when it has fewer items than tomadores, when nothing was
				// built but the view model has holders, or when the view model has more holders
				// than were built.
				if ((tomadores != null && searchCompanyPicker.Items.Count < tomadores.Count()) || (tomadores == null && ViewModel.Tomadores.Count() > 0) 
					|| (tomadores != null && ViewModel.Tomadores.Count() > tomadores.Count()))
				{
					// The view model's list is used when it has more entries than the picker.
					if (ViewModel.Tomadores.Count() > searchCompanyPicker.Items.Count())
						tomadores = ViewModel.Tomadores;

					// The picker is refilled only while it is on "all" or unset, so a chosen
					// holder is kept; its items are changed on the main thread because this method
					// runs on a background task.
					if (searchCompanyPicker.SelectedIndex <= 0)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							searchCompanyPicker.Items.Clear();
							foreach (Models.ElementoDesplegable t in tomadores)
							{
								searchCompanyPicker.Items.Add(CutString(t.Description, 24));
							}

							if (tomadores.Count() > 0)
								searchCompanyPicker.SelectedIndex = 0;
						});
					}
				}
			}
		}

		/// <summary>
		/// Text longer than length + 3 is cut to length characters plus "..."; with 24, a 28-character
		/// name becomes 27 characters. Listar strips the "..." before filtering.
		/// </summary>
		private string CutString(string description, int length)
		{
			if (!String.IsNullOrEmpty(description) && description.Length > length + 3)
				return description.Substring(0, length) + "...";

			return description;
		}

		protected void SearchCompanyPicker_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Any real selection, "all" included, re-runs the filter; -1, which follows clearing
			// the items, is ignored.
			if (searchCompanyPicker.SelectedIndex >= 0)
			{
				Listar();
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// This method is called when the BindingContext changes.
		}

		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			// This method is called when a property is changed on the page.
		}
	}
}
