/*
 * Plain phone entries, plus an observable list of them tagged with a PhoneType that is set only in
 * the constructor, so bound lists update as phones are added or removed.
 */
using DrateRix.Enums;
using System;

namespace DrateRix.Models
{
    public class Phone
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public bool IsEmergency { get; set; }
    }

    public class PhoneCollection : System.Collections.ObjectModel.ObservableCollection<Phone>
    {
        public PhoneType Type { get; private set; }

        public PhoneCollection(PhoneType type) : base() {
            Type = type;
        }
    }
}
