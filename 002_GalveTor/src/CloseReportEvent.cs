namespace GalveTor
{
    /// <summary>
    /// PubSub message: when CloseGarageReport is true the garage report page removes itself.
    /// </summary>
    public class CloseReportEvent
    {
        public bool CloseGarageReport { get; set; }
    }
}
