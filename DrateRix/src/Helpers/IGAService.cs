using System;

namespace DrateRix.Helpers
{
    /// <summary>
    /// Interface to a Google Analytics Service.
    /// </summary>
    public interface IGAService
    {
        /// <summary>
        /// Track a Page view.
        /// </summary>
        /// <param name="name">Page name.</param>
        void TrackPage(string name);

        /// <summary>
        /// Track an event
        /// </summary>
        /// <param name="category">Event category.</param>
        /// <param name="name">Event name.</param>
        void TrackEvent(string category, string name);

        /// <summary>
        /// Track an exception
        /// </summary>
        /// <param name="ex">Exception to be tracked.</param>
        /// <param name="isFatal">Whether the exception is fatal or not.</param>
        void TrackException(Exception ex, bool isFatal);
    }
}
