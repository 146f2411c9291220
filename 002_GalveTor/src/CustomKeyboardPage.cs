using Xamarin.Forms;

namespace GalveTor
{
    /// <summary>
    /// Custom keyboard page.
    /// </summary>
    public class CustomKeyboardPage : BaseContentPage
    {
        /// <summary>
        /// The cancels touches in view.
        /// </summary>
        public bool CancelsTouchesInView = true;
    }
}
