/*
 * Plain record of an office's contact details, opening hours and coordinates, implementing
 * IMapInfo through settable auto-properties.
 */
namespace DrateRix.Models
{
    public class Office : IMapInfo {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string OpeningHours { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
