namespace GalveTor
{
    /// <summary>
    /// Request review event.
    /// </summary>
    public class RequestReviewEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.RequestReviewEvent"/> class.
        /// </summary>
        public RequestReviewEvent()
        {
        }
    }
}
