namespace DrateRix.Enums
{
    /// <summary>
    /// Unknown is 0, so an unset status reads as Unknown.
    /// </summary>
    public enum RequestStatus
    {
        /// <summary>
        /// It could not be determined the request status
        /// </summary>
        Unknown,

        /// <summary>
        /// Pending status.
        /// </summary>
        Pending,

        /// <summary>
        /// Accepted status.
        /// </summary>
        Accepted,

        /// <summary>
        /// Rejected status.
        /// </summary>
        Rejected,
    }
}
