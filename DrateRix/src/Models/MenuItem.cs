/*
 * Menu entry whose MenuType starts as Home. Only Color raises change notifications; the other
 * properties are plain auto-properties.
 */
using XLabs.Data;
using DrateRix.Enums;

namespace DrateRix.Models
{
    public class MenuItem : ObservableObject
    {
        public string Title { get; set; }
        public string Details { get; set; }
        public int Id { get; set; }
        public MenuItem()
        {
            MenuType = MenuType.Home;
        }

        public string Icon { get; set; }
        public MenuType MenuType { get; set; }

        private string _color;
        public string Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value); }
        }
    }
}
