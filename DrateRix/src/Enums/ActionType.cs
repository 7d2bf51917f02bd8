namespace DrateRix.Enums
{
    /// <summary>
    /// Action type to be performed.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// App link screen.
        /// </summary>
        AppLink = 1,

        /// <summary>
        /// Web link screen.
        /// </summary>
        WebLink = 2,

        /// <summary>
        /// Phone link screen.
        /// </summary>
        PhoneLink = 3,
    }
}
