using System.Globalization;

namespace DrateRix.Helpers
{
    /// <summary>
    /// Interface to localization services.
    /// </summary>
    public interface ILocalizeService
    {
        /// <summary>
        /// Returns the current user culture, based on device's language settings.
        /// </summary>
        CultureInfo GetCurrentCultureInfo();
    }
}
