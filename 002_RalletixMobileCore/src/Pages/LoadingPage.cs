using Xamarin.Forms;

namespace Ralletix.Mobile.Core.Pages
{
	/// <summary>
	/// A loader with a line of text, shown while the app works.
	/// </summary>
	public class LoadingPage : ContentPage
	{
		private Label _text;

		public LoadingPage(string text)
		{
			BackgroundColor = Styles.BackgroundColour;
			_text = new Label() { Text = text, Style = App.Styles.PageTextStyle };

			Content = new StackLayout()
			{
				VerticalOptions = LayoutOptions.Center,
				Children = { new ActivityIndicator() { IsRunning = true, Color = Color.White }, _text }
			};
		}

		public void UpdateText(string text)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				_text.Text = text;
			});
		}
	}
}
