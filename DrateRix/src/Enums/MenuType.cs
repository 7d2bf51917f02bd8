namespace DrateRix.Enums
{
    /// <summary>
    /// Values are implicit from 0 in this order, so reordering members changes every number after
    /// the change.
    /// </summary>
    public enum MenuType
    {
        /// <summary>
        /// The home menu item.
        /// </summary>
        Home,

        /// <summary>
        /// The contracts menu item.
        /// </summary>
        Contracts,

        /// <summary>
        /// The policies menu item.
        /// </summary>
        Policies,

        /// <summary>
        /// The phone numbers menu item.
        /// </summary>
        PhoneNumbers,

        /// <summary>
        /// The offices menu item.
        /// </summary>
        Offices,

        /// <summary>
        /// The claims menu item.
        /// </summary>
        Claims,

        /// <summary>
        /// The products menu item.
        /// </summary>
        Products,

        /// <summary>
        /// The news menu item.
        /// </summary>
        News,

        /// <summary>
        /// The alerts menu item.
        /// </summary>
        Alerts,

        /// <summary>
        /// The profile menu item.
        /// </summary>
        Profile,

        /// <summary>
        /// The new claim menu item.
        /// </summary>
        NewClaim,

        /// <summary>
        /// The requests menu item.
        /// </summary>
        Requests,

        /// <summary>
        /// The receipts menu item.
        /// </summary>
        Receipts,

        /// <summary>
        /// The close session menu item.
        /// </summary>
        CloseSession,
    }
}
