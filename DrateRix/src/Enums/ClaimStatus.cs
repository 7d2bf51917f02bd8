using DrateRix.Resources;

namespace DrateRix.Enums
{
    /// <summary>
    /// Represents the claim status
    /// </summary>
    public enum ClaimStatus
    {
        /// <summary>
        /// It could not be determined the claim status
        /// </summary>
        Unknown,
        
        /// <summary>
        /// Pending delivery
        /// </summary>
        PendingDelivery,
        
        /// <summary>
        /// Claim being processed
        /// </summary>
        Processing,
        
        /// <summary>
        /// Claim has been processed and it is closed
        /// </summary>
        Processed
    }
}
