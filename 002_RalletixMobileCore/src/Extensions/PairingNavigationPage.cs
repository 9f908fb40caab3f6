/*
 * Pairing navigation page that keeps its root pairing page for GetRoot and only lets hardware back
 * pop pushed pages.
 */
using Xamarin.Forms;

namespace Ralletix.Mobile.Core.Extensions
{
    public class PairingNavigationPage: NavigationPage
    {
        private PairingPage _root;

        public PairingNavigationPage(PairingPage root) : base(root)
        {
            _root = root;
            Style = App.Styles.NavigationBarStyle;
        }

        public Page GetRoot()
        {
            return _root;
        }

        protected override bool OnBackButtonPressed()
        {
            // With just the root on the stack, false is returned and base is skipped, so the root
            // is never popped.
            if (this.Navigation.NavigationStack.Count > 1)
            {
                return base.OnBackButtonPressed();
            }

            return false;
        }
    }
}
