using Xamarin.Forms;

namespace DrateRix.Helpers
{
    public static class GAService
    {
        /// <summary>
        /// Hands the page view on to the platform's IGAService, when one is registered.
        /// </summary>
        public static void TrackPage(string name)
        {
            DependencyService.Get<IGAService>()?.TrackPage(name);
        }
    }
}
