/*
 * Routing effect resolved by the id "GalveTor.BorderlessEntryEffect", so platform code must export
 * an effect under that group and name.
 */
using Xamarin.Forms;

namespace GalveTor.Effects
{
    public class BorderlessEntryEffect : RoutingEffect
    {
        public BorderlessEntryEffect() : base("GalveTor.BorderlessEntryEffect")
        {
        }

    }
}
