// Stands in for Rg.Plugins.Popup.Services.PopupNavigation: one stack of open popups. Pushing a
// popup makes it appear (OnAppearing), removing it makes it disappear (OnDisappearing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly Lazy<IPopupNavigation> _instance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => _instance.Value;
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();

        // A copy, so callers may enumerate it while popups open or close.
        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _stack.Add(page);
            }

            var animation = animate && page.IsAnimationEnabled ? page.Animation : null;
            animation?.Preparing(page.Content, page);
            if (page.Parent == null)
                page.Parent = Application.Current.MainPage; // as on Android: the popup navigates with the main page's stack
            // Only the page's appearing event is raised and no platform view is created.
            // Rg.Plugins.Popup's PushAsync also attaches the popup to the platform window and
            // draws it above the current page.
            page.SendAppearing();
            if (animation != null)
                await animation.Appearing(page.Content, page);
        }

        public async Task PopAsync(bool animate = true)
        {
            PopupPage top;
            lock (_stack)
            {
                if (_stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                top = _stack[_stack.Count - 1];
            }
            await RemovePageAsync(top, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (true)
            {
                PopupPage top;
                lock (_stack)
                {
                    if (_stack.Count == 0)
                        return;
                    top = _stack[_stack.Count - 1];
                }
                await RemovePageAsync(top, animate);
            }
        }

        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_stack)
            {
                if (!_stack.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }

            var animation = animate && page.IsAnimationEnabled ? page.Animation : null;
            if (animation != null)
                await animation.Disappearing(page.Content, page);

            lock (_stack)
            {
                if (!_stack.Remove(page))
                    return;
            }
            page.SendDisappearing();
            animation?.Disposing(page.Content, page);
            if (page.Parent == Application.Current.MainPage)
                page.Parent = null;
        }
    }
}
