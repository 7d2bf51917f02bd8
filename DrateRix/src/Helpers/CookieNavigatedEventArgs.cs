/*
 * Event data for a finished navigation: its URL and a cookie collection.
 */
using System;
using System.Net;

namespace DrateRix.Helpers
{
    public class CookieNavigatedEventArgs : EventArgs
    {
        public CookieCollection Cookies { get; set; }
        public string Url { get; set; }
    }
}
