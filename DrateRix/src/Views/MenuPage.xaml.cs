/*
 * Shows a menu list bound to the given view model, passes each tapped entry's menu type to
 * MenuSelectionChanged, and records a page view whenever the page appears.
 */
using System;
using DrateRix.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateRix.ViewModels;
using XLabs.Ioc;

namespace DrateRix.Views
{
    public partial class MenuPage : ContentPage
    {
        public Action<MenuType> MenuSelectionChanged;

        public MenuPage(MenuViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;

            listView.ItemSelected += (sender, args) =>
            {
                if (listView.SelectedItem == null)
                    return;

                var menuItem = listView.SelectedItem as Models.MenuItem;
                MenuSelectionChanged?.Invoke(menuItem.MenuType);
                // Clearing the selection lets the same entry be tapped again; the null selection
                // event this raises is ignored by the check above.
                listView.SelectedItem = null;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Helpers.GAService.TrackPage(GetType().Name);
        }
    }
}
