namespace GalveTor
{
    /// <summary>
    /// App close event.
    /// </summary>
    public class AppCloseEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalveTor.AppCloseEvent"/> class.
        /// </summary>
        public AppCloseEvent()
        {
        }
    }
}
