/*
 * Drives a warning banner inside a grid supplied by the caller, shown only while new claims are
 * pending. The constructor builds the banner once and leaves it hidden: a warning icon sits in the
 * narrow column and a label in the wide one. Outside the Claims menu it also adds a tap that opens
 * Claims while the app is online. UpdateNewClaimStatus then asks the service for new claims and,
 * on the main thread, either hides the grid or fills the label with a title plus a second phrase
 * chosen by connectivity and menu type. The constructor must run first, since it creates the label
 * that updates write to.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using DrateRix.Enums;
using DrateRix.Resources;
using DrateRix.Data;
using DrateRix.Views;
using System.Threading.Tasks;

namespace DrateRix.Helpers
{
    public class NewClaimStatusHelper
    {
        /// <summary>
        /// Decides both whether the banner gets a tap handler and which second phrase it shows.
        /// </summary>
        private MenuType _menuType;
        private Grid _grid;
        private Label _label;

        public NewClaimStatusHelper(MenuType menuType, Grid grid)
        {
            _menuType = menuType;
            _grid = grid;

            // Starts hidden; only UpdateNewClaimStatus makes it visible, and only once claims are
            // found.
            _grid.IsVisible = false;
            _grid.Padding = 5;
            _grid.ColumnSpacing = 10;
            _grid.HeightRequest = 60;
            grid.BackgroundColor = Color.FromHex(Constants.PendingClaimWarningBackgroundColorHex);
            // Star widths split the free width 15:85 between icon and text, e.g. 200 units become
            // 30 and 170.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(85, GridUnitType.Star) });

            var warningIcon = new Image
            {
                Source = "ic_warning.png",
                VerticalOptions = LayoutOptions.Center,
            };
            grid.Children.Add(warningIcon, 0, 0);

            var labelStackLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
            // Kept in _label so later updates can replace its formatted text without searching the
            // grid's children.
            labelStackLayout.Children.Add(_label = new Label());
            grid.Children.Add(labelStackLayout, 1, 0);

            // On the Claims menu the banner gets no tap handler, and its text offers a retry
            // instead of a link.
            if (_menuType == MenuType.Claims) return;
            _grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                Command = new Command(async () =>
                {
                    // Requires the main page to be a MasterView; taps while offline do nothing.
                    if (!App.CurrentApp.IsOffline) await(Application.Current.MainPage as MasterView).SetPage(MenuType.Claims);
                })
            });
        }

        /// <summary>
        /// Callable off the UI thread because every UI change is dispatched to the main thread;
        /// each call creates its own Services instance.
        /// </summary>
        public async Task UpdateNewClaimStatus()
        {
            var services = new Services();
            var newClaims = await services.GetNewClaimsAsync();
            // With no new claims the banner is hidden and the label keeps whatever text it had
            // before.
            if (newClaims.Count() == 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _grid.IsVisible = false;
                });
                return;
            }

            FormattedString formattedText;
            // Offline takes priority over menu type, so even on the Claims menu an offline device
            // shows the no-connection phrase.
            if (App.CurrentApp.IsOffline)
            {
                // All three variants share a title and a spacer in the first warning color; only
                // the third span's text differs, drawn in the second color.
                formattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = AppResources.PendingClaimWarningTitle, FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning1ColorHex)},
                        new Span { Text = " ", FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning1ColorHex)},
                        new Span { Text = AppResources.PendingClaimWarningNoConnection, FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning2ColorHex)}
                    }
                };
            }
            else if (_menuType == MenuType.Claims)
            {
                formattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = AppResources.PendingClaimWarningTitle, FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning1ColorHex)},
                        new Span { Text = " ", FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning1ColorHex)},
                        new Span { Text = AppResources.PendingClaimWarningRetry, FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning2ColorHex)}
                    }
                };
            }
            else
            {
                formattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = AppResources.PendingClaimWarningTitle, FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning1ColorHex)},
                        new Span { Text = " ", FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning1ColorHex)},
                        new Span { Text = AppResources.PendingClaimWarningClickHere, FontAttributes = Constants.DefaultCaptionFontAttributes, ForegroundColor = Color.FromHex(Constants.PendingClaimWarning2ColorHex)}
                    }
                };
            }

            // Text and visibility change in one main-thread action, so the new text is in place
            // before the banner becomes visible.
            Device.BeginInvokeOnMainThread(() =>
            {
                _label.FormattedText = formattedText;
                _grid.IsVisible = true;
            });
        }
    }
}
