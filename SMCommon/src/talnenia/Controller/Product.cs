namespace talnenia.Controller
{
    /// <summary>
    /// The product of the stored entitlement. Unset strings are empty, never null.
    /// </summary>
    public class Product
    {
        public string ProductId { get; set; } = string.Empty;
        public string ProductName { get; set; } = string.Empty;
        public string ECommId { get; set; } = string.Empty;
        public string EmailAddress { get; set; } = string.Empty;
        public string SerialNumber { get; set; } = string.Empty;
        public string ExpDateStr { get; set; } = string.Empty;
        public int SegmentId { get; set; }
    }
}
