/*
 * Navigation page for login screens with the shared bar style; hardware back returns false without
 * calling base, so nothing is popped.
 */
using Xamarin.Forms;

namespace Ralletix.Mobile.Core.Extensions
{
    public class LoginNavigationPage : NavigationPage
    {
        public LoginNavigationPage(Page root) : base(root)
        {
            Style = App.Styles.NavigationBarStyle;
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
