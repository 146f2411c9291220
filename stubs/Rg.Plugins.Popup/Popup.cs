// Stands in for Rg.Plugins.Popup's platform entry (Rg.Plugins.Popup.Popup): Init and SendBackPressed,
// called by the Android head's MainActivity.
using System;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        public static object Context { get; private set; }

        public static void Init(object context)
        {
            Context = context;
            IsInitialized = true;
        }

        // The top popup gets the back press first; if it does not keep it, the popup is closed.
        // With no popup open, the activity's own handler runs.
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var top = stack[stack.Count - 1];
                if (!top.SendBackButtonPressed())
                    PopupNavigation.Instance.RemovePageAsync(top);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
