/*
 * Observable pair of a name and the time it was last updated, both raising change notifications
 * through SetProperty.
 */
using XLabs.Data;
using System;

namespace DrateRix.Models
{
    public class CachedEntity : ObservableObject
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private DateTime _lastUpdated;
        public DateTime LastUpdated
        {
            get { return _lastUpdated; }
            set { SetProperty(ref _lastUpdated, value); }
        }
    }
}
