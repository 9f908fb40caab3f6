/*
 * Manual pairing form. A two-row grid holds a server URL entry and a code entry, and a submit
 * button passes both raw texts to PrimaryView.SubmitManual. The page builds on the layout and main
 * view that PairingPage creates, adding its text and controls to the base's TextWrapper and
 * ContentLayout.
 */
using System;

using Xamarin.Forms;
using Ralletix.Mobile.Core.Language;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Shared;

namespace Ralletix.Mobile.Core {
	public class ManualPairingPage : PairingPage {
		private Entry _codeInput;
		private Entry _urlEntry;
		/// <summary>
		/// The base constructor has already created _layout and added the help toolbar item, so the
		/// body below can add children to it straight away.
		/// </summary>
		public ManualPairingPage(PrimaryView mainView, bool isMainMethod) : base(mainView) {
			Title = Strings.ManualPairingPageTitle.ToUpper();

			var codeText = new Label() {
				Style = App.Styles.PageTextStyle,
				Text = Strings.ManualPageText,
			};

			_layout.TextWrapper.Children.Add(codeText);

			var mainLayout = new StackLayout() {
				VerticalOptions = LayoutOptions.StartAndExpand,
				HorizontalOptions = LayoutOptions.Fill
			};

			_layout.ContentLayout.Children.Add(mainLayout);

			var centeredLayout = new StackLayout() {
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};

			mainLayout.Children.Add(centeredLayout);

			var inputGrid = new Grid() {
				HorizontalOptions = LayoutOptions.Center
			};

			// Column 0 is auto-sized for the labels, and column 1 takes the remaining width for
			// the entries. Row 0 holds the URL and row 1 holds the code.
			inputGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
			inputGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
			inputGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			inputGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
			centeredLayout.Children.Add(inputGrid);

			var urlLabel = new Label() { Text = Strings.UrlInputLabel, Style = App.Styles.inputLabelStyle };
			// Grid Children.Add takes column and then row, so this places the label at column 0,
			// row 0.
			inputGrid.Children.Add(urlLabel, 0, 0);
			this._urlEntry = new Entry() {
				Keyboard = Keyboard.Url,
				Style = App.Styles.inputEntryStyle
			};

			inputGrid.Children.Add(_urlEntry, 1, 0);

			var inputLabel = new Label() { Text = Strings.CodeInputPlaceholder, Style = App.Styles.inputLabelStyle };
			inputGrid.Children.Add(inputLabel, 0, 1);
			this._codeInput = new Entry() {
				Style = App.Styles.inputEntryStyle,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			inputGrid.Children.Add(_codeInput, 1, 1);

			var manualButton = new Button() {
				Text = Strings.ManualButton,
				Style = App.Styles.wizardButtonStyle,
			};

			manualButton.Clicked += SubmitManual;

			_layout.ContentLayout.Children.Add(manualButton);

			Content = _layout;
		}

		private async void SubmitManual(object sender, EventArgs args) {
			// Passes the URL first and the code second, with no trimming or checking here. Any
			// checking happens further along the chain.
			await this._mainView.SubmitManual(this._urlEntry.Text, this._codeInput.Text);
		}
	}
}
