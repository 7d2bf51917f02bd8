/*
 * Implements IGAService with empty methods, so tracking calls from shared code succeed without
 * sending anything. The class is registered with the Xamarin.Forms DependencyService and also
 * offers a lazily created static instance.
 */
using Android.Content;
using DrateRix.Helpers;
using System;
using Xamarin.Forms;

[assembly: Dependency (typeof(DrateRix.Droid.Helpers.GAServiceDroid))]
namespace DrateRix.Droid.Helpers
{
    public class GAServiceDroid : IGAService
    {
        static GAServiceDroid _thisRef = null;
        /// <summary>
        /// Creates the static instance on the first call and returns the same one afterwards. It is
        /// separate from any instance that DependencyService creates.
        /// </summary>
        public static GAServiceDroid GetInstance()
        {
            if (_thisRef == null)
                _thisRef = new GAServiceDroid();
            return _thisRef;
        }

        
        public void Init(Context AppContext, string trackingId)
        {
        }

        public void TrackPage(string name)
        {
        }

        public void TrackEvent(string category, string name)
        {
        }

        public void TrackException(Exception ex, bool isFatal)
        {
        }

        
    }
}
