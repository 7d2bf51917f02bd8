namespace DrateRix.Enums
{
    /// <summary>
    /// PolicyType values.
    /// </summary>
    public enum PolicyType
    {
        /// <summary>
        /// Motor is 0 and also the default, and it is the only member PolicyTypeIsNotMotorConverter
        /// singles out.
        /// </summary>
        Motor,
        Personal,
        Multirisk,
        Other
    }
}
