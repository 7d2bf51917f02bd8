namespace DrateRix.Enums
{
    /// <summary>
    /// Values are implicit from 0, so inserting or reordering members changes their numbers.
    /// </summary>
    public enum AlertType
    {
        /// <summary>
        /// An alert concerning policy management.
        /// </summary>
        Management,

        /// <summary>
        /// An alert concerning policy expiration.
        /// </summary>
        Expiration,

        /// <summary>
        /// An alert concerning policy claim.
        /// </summary>
        Claim,

        /// <summary>
        /// An alert concerning based on policy recommendation.
        /// </summary>
        Recommendation,

        /// <summary>
        /// An alert with generic content.
        /// </summary>
        Generic,
    }
}
