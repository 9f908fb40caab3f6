using Xamarin.Forms;

namespace Ralletix.Mobile.Core.Extensions
{
    /// <summary>
    /// Content page with the app's background, which the login and pairing pages derive from.
    /// </summary>
    public class GradientContentPage : ContentPage
    {
        public GradientContentPage()
        {
            BackgroundColor = Styles.BackgroundColour;
        }
    }
}
