namespace DrateRix.Enums
{
    /// <summary>
    /// Implicit values: Emergency is 0 and also the default.
    /// </summary>
    public enum PhoneType
    {
        /// <summary>
        /// An emergency phone number.
        /// </summary>
        Emergency,

        /// <summary>
        /// An assistance phone number.
        /// </summary>
        Assistance,
    }
}
