/*
 * Shows the offices held by an OfficesViewModel, loading them on the first appearance and building
 * one white Grid card per office in code. Each card holds the name, address and opening hours,
 * e-mail and phone buttons, and a map preview. On UWP the preview is replaced by a button. The
 * buttons and the map tap all run the view model's commands with that office as parameter. Missing
 * text fields show "-" instead of empty text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using DrateRix.Enums;
using DrateRix.ViewModels;
using DrateRix.Resources;
using System.Threading.Tasks;
using DrateRix.Helpers;

namespace DrateRix.Views
{
    public partial class OfficesPage : XLabs.Forms.Mvvm.BaseView
    {
        public OfficesPage()
        {
            InitializeComponent();
			// The view model is created here, but offices load only in OnAppearing.
			BindingContext = new OfficesViewModel();
        }

        OfficesViewModel ViewModel { get { return BindingContext as OfficesViewModel; } }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(GetType().Name);
            // Skips loading while the view model is busy or once it has offices. Coming back to
            // the page keeps the cards built the first time instead of loading and rebuilding
            // them.
            if (ViewModel == null || ViewModel.IsBusy || ViewModel.Offices.Count > 0)
            {
                return;
            }
            // Awaited off the main thread, so Offices and Message are final before the layout is
            // rebuilt below, and the screen is not blocked while loading.
            await Task.Run(() =>
            {
                ViewModel.ExecuteLoadOfficesCommand();
            });
            // Cleared before building so cards are never added twice. When the view model sets
            // Message, the stack stays empty and no cards are built.
            OfficesStackLayout.Children.Clear();
            if (string.IsNullOrEmpty(ViewModel.Message))
            {
                LoadGrid();
            }
        }
        private void LoadGrid()
        {
            // Each office becomes its own Grid card, appended to OfficesStackLayout in list order.
            foreach (var office in ViewModel.Offices)
            {
                // The row counter restarts for each card. The post-increments below place the name
                // in row 0, address and hours in row 1, e-mail and phone in row 2, and the map in
                // row 3, matching the four Auto rows.
                int row = 0;
                
                // 1 row
                var nameLbl = new Label { FormattedText = !string.IsNullOrEmpty(office.Name) ? office.Name : "-", Style = (Style)Application.Current.Resources["HeaderLabelStyle"] };
                var nameStackLayout = new StackLayout { Padding = new Thickness(15, 15, 15, 0) };
                nameStackLayout.Children.Add(nameLbl);
                
                // 2  row
                var labelAddressCaption = new Label { FormattedText = !string.IsNullOrEmpty(office.Address) ? office.Address : "-", Style = (Style)Application.Current.Resources["Dark2TextLabelStyle"] };
                var addressCaptionStackLayout = new StackLayout{Padding = new Thickness(15,0,0,0)};
                addressCaptionStackLayout.Children.Add(labelAddressCaption);
                // On UWP the address block gets a fixed height of 150; the opening-hours block
                // gets the same below.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    addressCaptionStackLayout.HeightRequest = 150;
                }

                //3 row
                var labelOpeningHoursCaption = new Label { FormattedText = AppResources.OpeningHours, Style = (Style)Application.Current.Resources["Dark2TextLabelStyle"] };
                var labelOpeningHours = new Label { FormattedText = !string.IsNullOrEmpty(office.OpeningHours) ? office.OpeningHours : "-", Style = (Style)Application.Current.Resources["TextLabelStyle"] };
                var openingCaptionStackLayout = new StackLayout { Padding = new Thickness(0, 0, 15, 0), Spacing = 0 };
                openingCaptionStackLayout.Children.Add(labelOpeningHoursCaption);
                if (Device.RuntimePlatform == Device.UWP)
                {
                    openingCaptionStackLayout.HeightRequest = 150;
                }
                openingCaptionStackLayout.Children.Add(labelOpeningHours);

                // 4 row
                var btnMail = new Button { 
                    Text = !string.IsNullOrEmpty(office.Email) ? office.Email : "-", 
                    Image = "ic_offices_arroba.png", 
                    TextColor = Color.White, BackgroundColor = Color.FromHex("#568dc6"), 
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), 
                    HeightRequest = Device.RuntimePlatform == Device.UWP ? 40 : 30, 
                    BorderRadius = 3,
                    Command = ViewModel.OpenEmailCommand,
                    CommandParameter = office
                };
                // Both buttons pass the office as CommandParameter, so the shared commands know
                // which office was tapped. Their height is 40 on UWP and 30 elsewhere.
                var emailStackLayout = new StackLayout { Padding = new Thickness(15, 0, 0, 0) };
                emailStackLayout.Children.Add(btnMail);

                // 5 row
                var btnPhone = new Button
                {
                    Text = !string.IsNullOrEmpty(office.Phone) ? office.Phone : "-",
                    TextColor = Color.White, BackgroundColor = Color.FromHex("#568dc6"), 
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), 
                    HeightRequest = Device.RuntimePlatform == Device.UWP ? 40 : 30, 
                    BorderRadius = 3, 
                    Command = ViewModel.OpenPhoneCommand,
                    CommandParameter = office
                };
                // The phone icon is set only off UWP, while the e-mail icon is set on every
                // platform.
                if (Device.RuntimePlatform != Device.UWP)
                {
                    btnPhone.Image = "ic_offices_telf.png";
                }
                var phoneStackLayout = new StackLayout { Padding = new Thickness(0, 0, 15, 0) };
                phoneStackLayout.Children.Add(btnPhone);

                // 6 row
                View mapView;
                // UWP gets a full-width View map button instead of an embedded map; both paths run
                // OpenMapCommand with the office.
                if (Device.RuntimePlatform == Device.UWP)
                { 
                    var fullWidthbtn = new Button
                    {
                        Text = AppResources.ViewMap,
                        TextColor = Color.White, BackgroundColor = Color.FromHex("#568dc6"), 
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)), 
                        HeightRequest = 40, 
                        BorderRadius = 3, 
                        Command = ViewModel.OpenMapCommand,
                        CommandParameter = office
                    };
                    var gridMapAndroidWinphoneStackLayout = new StackLayout { Padding = new Thickness(15, 0, 15, 15) };
                    gridMapAndroidWinphoneStackLayout.Children.Add(fullWidthbtn);
                    mapView = gridMapAndroidWinphoneStackLayout;
                }
                else
                {
                    var gridMap = new Grid();
                    // Scrolling is off so the 100-high preview stays fixed on the office. The map
                    // is centred on its coordinates with a 100-metre radius and carries one pin
                    // labelled with the office name.
                    var map = new Map { HasScrollEnabled = false, HeightRequest = 100 };
                    var pos = new Position(office.Latitude, office.Longitude);
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(pos, new Distance(100)));
                    map.Pins.Add(new Pin
                    {
                        Type = PinType.Place,
                        Position = pos,
                        Label = !string.IsNullOrEmpty(office.Name) ? office.Name : "-"
                    });
                    // Added after the map in the same grid cell, so it sits on top and takes the
                    // taps. A tap anywhere on the preview then runs OpenMapCommand instead of
                    // moving the map.
                    var tapLayer = new StackLayout { Opacity = 5 };
                    tapLayer.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = ViewModel.OpenMapCommand,
                        CommandParameter = office
                    });
                    gridMap.Children.Add(map);
                    gridMap.Children.Add(tapLayer);
                    mapView = gridMap;
                }

                // Grid
                var grid = new Grid
                {
                    BackgroundColor = Color.White,
                    RowSpacing = 15,
                    ColumnSpacing = 15,
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) }
                    },
                    RowDefinitions = {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }, 
                        new RowDefinition { Height = GridLength.Auto },
                    }
                };
                // The columns split the width 6:4, so 600 of 1000 units go to the left column. The
                // name and map span both columns, while the paired rows use one column each.
                grid.Children.Add(nameStackLayout, 0, row++);
                Grid.SetColumnSpan(nameStackLayout, 2);

                grid.Children.Add(addressCaptionStackLayout, 0, row);

                grid.Children.Add(openingCaptionStackLayout, 1, row++);

                grid.Children.Add(emailStackLayout, 0, row);

                grid.Children.Add(phoneStackLayout, 1, row++);
                // row is 3 here after the earlier increments, so the map takes the last defined
                // row.
                grid.Children.Add(mapView, 0, row++);
                Grid.SetColumnSpan(mapView, 2);

                // Agregar grid al stacklayout
                OfficesStackLayout.Children.Add(grid);
            }
        }
    }
}
