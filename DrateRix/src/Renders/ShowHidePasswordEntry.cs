/*
 * Xamarin.Forms Entry subclass that adds only an unnotified EntryText string.
 */
using Xamarin.Forms;
namespace DrateRix.Renders {
    public class ShowHidePasswordEntry : Entry{
        public string EntryText { get; set; }

        public ShowHidePasswordEntry() : base() {
        }

    }
}
