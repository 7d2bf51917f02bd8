namespace DrateRix
{
    /// <summary>
    /// Switches of the white-label build. This is the general build: the user types the brokerage
    /// code.
    /// </summary>
    public static class ConstantsBroker
    {
        public static readonly bool isBroker = false;
        // Never null: the home page compares it upper-cased.
        public static readonly string brokerageEntry = "";
        public static readonly string appName = "DrateRix";
        // eClient folder under ServicesUrl when the configuration names none.
        public static readonly string eClientSubFolderUrl = "eClient";
        public static readonly bool isAndorra = false;
        public static readonly bool isUserImageVisible = true;
        public static readonly bool showFilterPolizasCalvelio = true;
        public static readonly string NotificationHubName = "draterix";
    }
}
