/*
 * Maps the Android default locale to a fixed .NET culture. Spanish, Catalan, Portuguese and
 * English each get one set regional culture. Any other language becomes en-GB or es-ES, depending
 * on the current app profile's company.
 */
using DrateRix.Helpers;
using System;
using System.Globalization;
using Xamarin.Forms;

[assembly: Dependency(typeof(DrateRix.Droid.Helpers.LocalizeServiceDroid))]
namespace DrateRix.Droid.Helpers
{
    public class LocalizeServiceDroid : ILocalizeService
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default;
            var netLanguage = androidLocale.ToString().Replace("_", "-"); // turns pt_BR into pt-BR

            string result = netLanguage;
            if (result.Length >= 2)
            {
                // Only the two-letter language prefix is used and the region is dropped, so pt_BR
                // becomes pt-PT and en_US becomes en-GB.
                switch (result.Substring(0, 2))
                {
                    case "es":
                        result = "es-ES";
                        break;

                    case "ca":
                        result = "ca-ES";
                        break;

                    case "pt":
                        result = "pt-PT";
                        break;

                    case "en":
                        result = "en-GB";
                        break;

                    default:
                        // If no app or profile is loaded, other languages default to es-ES. The
                        // company check ignores case because of ToUpperInvariant.
                        if (App.CurrentApp != null && App.CurrentApp.Profile != null)
                        {
                            if (!string.IsNullOrEmpty(App.CurrentApp.Profile.Company) && App.CurrentApp.Profile.Company.ToUpperInvariant() == "JALBERO")
                                result = "en-GB";
                            else
                                result = "es-ES";
                        }
                        else
                            result = "es-ES";
                        break;
                }
            }                
            
            // A locale string shorter than two characters skips the mapping and reaches
            // CultureInfo unchanged.
            return new CultureInfo(result);
        }
    }
}
