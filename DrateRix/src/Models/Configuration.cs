/*
 * Plain settings holder with no logic. Its boolean switches set which features and home icons are
 * active and whether offices, phones and products come from the brokerage. Addresses, image
 * locations and toolbar colors are held as strings.
 */
namespace DrateRix.Models
{
    public class Configuration
    {
        public string CompanyCode { get; set; }
        public bool IsContractsActive { get; set; }
        public bool IsProductsActive { get; set; }
        public bool IsPolicyCoveragesActive { get; set; }

        public bool IsVisibleHomeIconClaimsActive { get; set; }
        public bool IsVisibleHomeIconRequestsActive { get; set; }
        public bool IsCreateClaimsActive { get; set; }
        public bool IsVisibleRequestsActive { get; set; }
        public bool IsVisibleReceiptsActive { get; set; }
        public bool IsHideLast5charsPolicy { get; set; }

        public bool GetOfficesFromBrokerage { get; set; }
        public bool GetPhonesFromBrokerage { get; set; }
        public bool GetProductsFromBrokerage { get; set; }

        /// <summary>
        /// Nothing here parses or checks these strings, so any of them may be null, empty or
        /// malformed when read.
        /// </summary>
        public string ServicesUrl { get; set; }
        public string NewsfeedUrl { get; set; }
        public string BackgroundImageUrl { get; set; }
        public string LargeLogoUrl { get; set; }
        public string SmallLogoUrl { get; set; }
        public string ToolbarBackgroundColorHex { get; set; }
        public string ToolbarForegroundColorHex { get; set; }
        public string ServicesSubdomainEClient { get; set; }
        public string URLPoliticaPrivacidad { get; set; }

        public bool IsAndorra { get; set; }
    }

}
