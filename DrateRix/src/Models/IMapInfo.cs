namespace DrateRix.Models
{
    /// <summary>
    /// Position in degrees with a pin label. All members are settable.
    /// </summary>
    public interface IMapInfo
    {
        /// <summary>
        /// Current Latitude position.
        /// </summary>
        double Latitude { get; set; }

        /// <summary>
        /// Current Longitude position.
        /// </summary>
        double Longitude { get; set; }

        /// <summary>
        /// Gets or sets the pin name.
        /// </summary>
        string Name { get; set; }
    }
}
