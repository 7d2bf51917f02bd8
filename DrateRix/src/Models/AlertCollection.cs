/*
 * Holds alerts in an observable collection whose read or unread status is fixed at construction.
 * Refresh raises a change for the computed unread-count string so that bindings read it again.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DrateRix.Models
{
    public class AlertCollection : ObservableCollection<Alert>
    {

        public bool Read { get; private set; }

        public string CustomCount {
            get {
                // A read collection shows no count; otherwise three alerts with one read give "2".
                if (Read)
                    return string.Empty;
                else
                    return this.Items.Where(x => !x.Read).Count().ToString();
            }
        }

        public void Refresh()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("CustomCount"));
        }

        public AlertCollection(bool read)
        {
            this.Read = read;
        }
    }
}
