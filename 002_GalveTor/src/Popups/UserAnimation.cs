/*
 * Fades popup content in from fully transparent as it appears and back out as it disappears.
 * Preparing sets opacity to 0 first, so the fade-in starts from invisible.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Interfaces.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace GalveTor.Popups
{
    class UserAnimation : IPopupAnimation
    {
        public void Preparing(View content, PopupPage page)
        {
            content.Opacity = 0;
        }

        public void Disposing(View content, PopupPage page)
        {
        }

        public async Task Appearing(View content, PopupPage page)
        {
            await content.FadeTo(1);
        }

        public async Task Disappearing(View content, PopupPage page)
        {
            await content.FadeTo(0);
        }
    }
}
