/*
 * Observable display item with an icon, caption, text and optional count, each property raising
 * change notifications through SetProperty.
 */
using XLabs.Data;

namespace DrateRix.Models
{
    public class Contract  : ObservableObject
    {
        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }

        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set { SetProperty(ref _caption, value); }
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        /// <summary>
        /// Nullable so a contract can carry no count at all, as distinct from a count of zero.
        /// </summary>
        private int? _itemsCount;
        public int? ItemsCount
        {
            get { return _itemsCount; }
            set { SetProperty(ref _itemsCount, value); }
        }
    }

    
}
