namespace DrateRix.Models
{
    /// <summary>
    /// One item of the news feed; Description holds the item's HTML.
    /// </summary>
    public class FeedItem
    {
        public string Title { get; set; }
        public string Link { get; set; }
        public string Description { get; set; }
    }
}
