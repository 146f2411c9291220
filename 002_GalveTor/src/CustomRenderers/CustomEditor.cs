/*
 * Adds no members and behaves exactly like the Editor it extends.
 */
using Xamarin.Forms;

namespace GalveTor.CustomRenderers
{
    public class CustomEditor : Editor
    {
        public CustomEditor()
        {
        }
    }
}
