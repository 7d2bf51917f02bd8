namespace DrateRix.Enums
{
    /// <summary>
    /// Unknown is 0, so an unset status reads as Unknown.
    /// </summary>
    public enum ReceiptStatus
    {
        /// <summary>
        /// It could not be determined the receipt status
        /// </summary>
        Unknown,

        /// <summary>
        /// Pending status.
        /// </summary>
        Pending,

        /// <summary>
        /// Charged status.
        /// </summary>
        Charged,

        /// <summary>
        /// Canceled status.
        /// </summary>
        Canceled,
    }
}
