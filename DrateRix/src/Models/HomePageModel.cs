/*
 * Holds the home request count as text, initially "0", plus a visibility flag; plain
 * auto-properties, so setting them calls no SetProperty.
 */
using XLabs.Data;

namespace DrateRix.Models
{
    public class HomePageModel : ObservableObject
    {
        public string RequestItemsCount { get; set; }

        public bool RequestItemsVisible { get; set; }

        public HomePageModel()
        {
            RequestItemsCount = "0";
            RequestItemsVisible = false;
        }
    }
}
