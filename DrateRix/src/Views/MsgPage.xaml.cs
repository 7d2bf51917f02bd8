/*
 * Shows a result or error message after a login, registration, PIN or password-change step, then
 * sends the user on when the action button is tapped. The constructor picks the notification text
 * from namePage and numError, fills its placeholders from parametres, and labels the button from
 * numError alone. It keeps all three arguments in fields, because OnActionButtonCompleted decides
 * where to go from the same values: it either replaces Application.Current.MainPage or pops back.
 * The parameterless constructor sets only the title.
 */
using System;
using DrateRix.Resources;
using DrateRix.Helpers;
using Xamarin.Forms;

namespace DrateRix.Views
{
    public partial class MsgPage : ContentPage
    {
        /// <summary>
        /// The constructor arguments are kept here so the button handler can route by the same page
        /// name and code that chose the message.
        /// </summary>
        int numErrorParam;
        string namePageParam;
        string[] parametres;

        public MsgPage()
        {
            Title = ConstantsBroker.appName;
        }

        public MsgPage(String namePage, int numError, params String[] parametres)
        {
            // InitializeComponent must run first, because NotificationLabel and ActionButton come
            // from the XAML and are used below.
            InitializeComponent();
            Title = ConstantsBroker.appName;
            numErrorParam = numError;
            namePageParam = namePage;
            this.parametres = parametres;
            // With a null or empty page name the label keeps its XAML text, but the button label
            // below is still set.
            if (!String.IsNullOrEmpty(namePage))
            {
                switch (namePage)
                {

                    case "ChangePassword":
                        // For ChangePassword, code 3 and any code not listed leave the label
                        // unchanged.
                        switch (numError)
                        {
                            case 0://RECORDAR CONTRA
                                // String.Format takes parametres as its argument array, so {0} in
                                // the resource is replaced by parametres[0], {1} by parametres[1],
                                // and so on. Extra values are ignored.
                                NotificationLabel.Text = String.Format(AppResources.VALIDATION_PASSWORD_OK, parametres);
                                break;
                            case 1://CONTRA NO VALIDA FORMATO
                                NotificationLabel.Text = String.Format(AppResources.VALIDATION_PASSWORD_NOK, parametres);
                                break;
                            case 2://CONTRA YA SE HA USADO
                                NotificationLabel.Text = String.Format(AppResources.VALIDATION_PASSWORD_EXIST_HISTORIC, parametres);
                                break;
                            case 4://ERROR USUARIO NO EXISTE
                                NotificationLabel.Text = String.Format(AppResources.LOGIN_USER_NO_EXISTS, parametres);
                                break;
                            default:
                                break;
                        }
                        break;

                    case "AutoRegister":
                        switch (numError)
                        {
                            case 0:
                                // This is the only message shown without formatting, so parametres
                                // plays no part in it.
                                NotificationLabel.Text = AppResources.AutoRegisterPINSended;
                                break;
                            case 3://Usuario existe ya en App
                                NotificationLabel.Text = String.Format(AppResources.LOGIN_USER_EXISTS, parametres);
                                break;
                            case 4://Usuario No existe en App
                                NotificationLabel.Text = String.Format(AppResources.LOGIN_USER_NO_EXISTS, parametres);
                                break;
                            case 5://Error al recuperar usuario
                                NotificationLabel.Text = String.Format(AppResources.LOGIN_USER_ERROR, parametres);
                                break;
                            case 6://Registro simutaneo, varios usuarios
                                NotificationLabel.Text = String.Format(AppResources.LOGIN_USER_SEVERAL_USERS, parametres);
                                break;
                            case 7://Email no valido
                                NotificationLabel.Text = String.Format(AppResources.LOGIN_USER_EMAIL_NOK, parametres);
                                break;
                            default:
                                break;
                        }
                        break;

                    case "PinPage":
                        // In C# the position of default among the cases does not matter, so 999 is
                        // still matched by its own case below.
                        switch (numError)
                        {
                            case 1:
                                    NotificationLabel.Text = String.Format(AppResources.VALIDATION_PIN_NOK, parametres);//PIN ERRORR
                                    break;
                            case 2:
                                    NotificationLabel.Text = String.Format(AppResources.VALIDATION_PIN_TIMEOUT, parametres);//PILLAR TIEMPO
                                    break;
                                default:
                                break;
                            case 999:
                                    NotificationLabel.Text = String.Format(AppResources.VALIDATION_PIN_LOGIN_KO, parametres);
                                    break;
                        } break;
                    default:
                        break;
                }
            }

            // The button label depends only on numError: codes 1 to 3 get Back, and every other
            // value, including 999 and negative codes, gets OK.
            switch (numError)
            {
                case 0:
                    ActionButton.Text = AppResources.OKButton;
                    break;
                case 1:
                case 2:
                case 3:
                    ActionButton.Text = AppResources.BackButton;
                    break;
                default:
                    ActionButton.Text = AppResources.OKButton;
                    break;

            }


        }
        /// <summary>
        /// Called when ActionButton Completed.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        void OnActionButtonCompleted(Object sender, EventArgs e)
        {
            // The indicator is shown here and hidden at the end of this same handler, with no
            // await between the two.
            indicatorContainer.IsVisible = true;
            activityIndicator.IsVisible = true;
            activityIndicator.IsRunning = true;

            // For ChangePassword, routing uses parametres[4] rather than numErrorParam, so callers
            // must pass at least five parameters. For example, ("ChangePassword", 1, a, b, c, d,
            // "1") pops back to the previous page. Any value other than "0" or "1" does nothing.
            if (namePageParam == "ChangePassword")
            {
                if (parametres[4] == "0")//Error 2 user doesnt exist, go Login Page
                {
                    // Assigning MainPage replaces the whole navigation stack with a fresh login
                    // page.
                    Application.Current.MainPage = new NavigationPage(new LoginPage(App.CurrentApp.IsRegisterMode, false));
                }
                else
                {
                    // PopAsync is not awaited, so the indicator is hidden while the pop is still
                    // running.
                    if (parametres[4] == "1")//Error 1 go back, new CheckPage.
                        Navigation.PopAsync();
                }
            }
            else
            {
                // Every branch of each inner switch assigns the same page, so in practice only
                // numErrorParam decides the destination here.
                switch (numErrorParam)
                {
                    case 0://Todo bien, vamos a pillar.
                        switch (namePageParam)
                        {
                            case "AutoRegister":
                                Application.Current.MainPage = new MasterView();
                                break;
                            case "PinPage":
                                Application.Current.MainPage = new MasterView();
                                break;
                            default:
                                Application.Current.MainPage = new MasterView();
                                break;
                        }
                        break;

                    case 1:
                    case 2:
                    case 3:
                        switch (namePageParam)
                        {
                            case "AutoRegister":
                                Application.Current.MainPage = new NavigationPage(new LoginPage(true, false));
                                break;
                            case "PinPage":
                                Application.Current.MainPage = new NavigationPage(new LoginPage(true, false));
                                break;
                            default:
                                Application.Current.MainPage = new NavigationPage(new LoginPage(true, false));
                                break;
                        }
                        break;
                    // This comparison ignores case, so "pinpage" also matches here, although the
                    // constructor's switch on namePage is case-sensitive.
                    case 999://Vuelta a Login Page
                        if (namePageParam.Equals("PinPage", StringComparison.CurrentCultureIgnoreCase))
                        {
                            Application.Current.MainPage = new NavigationPage(new LoginPage(false, false));
                        }
                        else
                        {
                            Application.Current.MainPage = new NavigationPage(new LoginPage(true, false));
                        }
                        break;
                    // Codes 4 to 7 and any other unlisted code land here, on LoginPage(true,
                    // false).
                    default:
                        Application.Current.MainPage = new NavigationPage(new LoginPage(true, false));
                        break;
                }
            }
            indicatorContainer.IsVisible = false;
            activityIndicator.IsVisible = false;
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Called when page Appearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GAService.TrackPage(this.GetType().Name);
        }
    }
}
