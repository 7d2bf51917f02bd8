namespace DrateRix.Enums
{
    /// <summary>
    /// Unknown is 0 and also the default. RequestStatusToButtonConverter gives Unknown requests a
    /// state image instead of an arrow.
    /// </summary>
    public enum RequestType
    {
        /// <summary>
        /// It could not be determined the request type
        /// </summary>
        Unknown,

        /// <summary>
        /// Policy request
        /// </summary>
        Policy,

        /// <summary>
        /// Receipt request
        /// </summary>
        Receipt,

        /// <summary>
        /// Claim request
        /// </summary>
        Claim,

        /// <summary>
        /// General request
        /// </summary>
        General,

        /// <summary>
        /// Profile request
        /// </summary>
        Profile,
    }
}
