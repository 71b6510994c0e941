namespace A
{
    /// <summary>
    /// The fields of a toaster request, in the order Utils.GetRequest passes them.
    /// </summary>
    internal sealed class cbfd7c5c51204b5bb298fbe9ae470f2b2<TProductId, TECommId, TSerialNumber, TProductVersion, TLanguage, TSegmentId, TInstanceId, TToasterType>
    {
        public cbfd7c5c51204b5bb298fbe9ae470f2b2(TProductId productId, TECommId eCommId, TSerialNumber serialNumber, TProductVersion productVersion, TLanguage language, TSegmentId segmentId, TInstanceId instanceId, TToasterType toasterType)
        {
            ProductId = productId;
            ECommId = eCommId;
            SerialNumber = serialNumber;
            ProductVersion = productVersion;
            Language = language;
            SegmentId = segmentId;
            InstanceId = instanceId;
            ToasterType = toasterType;
        }

        public TProductId ProductId { get; }
        public TECommId ECommId { get; }
        public TSerialNumber SerialNumber { get; }
        public TProductVersion ProductVersion { get; }
        public TLanguage Language { get; }
        public TSegmentId SegmentId { get; }
        public TInstanceId InstanceId { get; }
        public TToasterType ToasterType { get; }
    }
}
