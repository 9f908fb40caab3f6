/*
 * Builds the app's shared look: static colours that can be used without an instance, and a set of
 * Xamarin.Forms Style objects created in the constructor. Several styles inherit through BasedOn,
 * so the constructor creates each base style before the styles that derive from it. Named font
 * sizes, platform-specific heights and the localised "or" text are read when the constructor runs.
 * They reflect the platform and language at that moment, not later changes.
 */
namespace Ralletix.Mobile.Core
{
    using Ralletix.Mobile.Core.Language;
    using Xamarin.Forms;

    /// <summary>
    /// Reusable styles that determine how the UI looks
    /// </summary>
    public class Styles
    {
        /// <summary>
        /// Public and mutable. BackgroundColour parses it on every read, so a new hex value shows
        /// up in later reads, but styles already built keep the colour they captured.
        /// </summary>
        public static string BackgroundColorHex = "#2d2d2d";

        public static Color BackgroundColour
        {
            get { return Color.FromHex(BackgroundColorHex); }
        }

        /// <summary>
        /// Parsed once, when the class is first used, unlike BackgroundColour, which is parsed on
        /// every read.
        /// </summary>
        public static Color NavBarColour = Color.FromHex("#353535");
        public static Color ButtonBlue = Color.FromHex("#1A86CA");

        /// <summary>
        /// Instance fields filled only by the constructor, so each new Styles builds its own Style
        /// objects.
        /// </summary>
        public Style NavigationBarStyle;
        public Style PageStyle;
        public Style OrTextStyle;
        public Style PageTextStyle;
        public Style LoginPageWelcomeMessageStyle;
        public Style LoginPageUserNameMessageStyle;
        public Style wizardButtonStyle;

        public Style inputOuterWrapperStyle;
        public Style inputInnerWrapperStyle;
        public Style inputEntryStyle;
        public Style inputLabelStyle;

        public Styles()
        {
            // Local base for several label styles that centres and expands a view both
            // horizontally and vertically. Label derives from View, so those label styles can use
            // it as BasedOn.
            var viewStyle = new Style(typeof(View))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand }
                }
            };

            // Takes the background from BackgroundColour as it reads at construction time.
            PageStyle = new Style(typeof(NavigationPage))
            {
                Setters =
                {
                    //makes the pages background color a blackish
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Styles.BackgroundColour }
                }
            };

            // Inherits PageStyle's background and adds the bar colour and white bar text.
            // PageStyle must already be assigned at this point, or BasedOn would be null.
            NavigationBarStyle = new Style(typeof(NavigationPage))
            {
                BasedOn = this.PageStyle,
                Setters = {
                    new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = Styles.NavBarColour },
                    new Setter { Property = NavigationPage.BarTextColorProperty, Value = Color.White}
                }
            };

            // The label text is fixed to Strings.Or, upper-cased in the current culture when the
            // constructor runs. The 43 height with centred vertical alignment places the word in
            // the middle of that band.
            OrTextStyle = new Style(typeof(Label))
            {
                BasedOn = viewStyle,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White},
                    new Setter { Property = Label.FontSizeProperty, Value = 14 },
                    new Setter { Property = Label.TextProperty, Value = Strings.Or.ToUpper() },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 43 },
                    new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };

            // Thickness(0, 20) gives no left or right margin and 20 above and below.
            PageTextStyle = new Style(typeof(Label))
            {
                BasedOn = viewStyle,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White},
                    new Setter { Property = Label.FontSizeProperty, Value = 18 },
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 20)},
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };

            LoginPageWelcomeMessageStyle = new Style(typeof(Label))
            {
                BasedOn = viewStyle,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White},
                    new Setter { Property = Label.FontSizeProperty, Value = 18 },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center }
                }
            };

            // Only adds bold to the welcome style, so it must be created after
            // LoginPageWelcomeMessageStyle.
            LoginPageUserNameMessageStyle = new Style(typeof(Label))
            {
                BasedOn = LoginPageWelcomeMessageStyle,
                Setters =
                {
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
                }
            };

            // Not based on viewStyle. Device.OnPlatform(40d, 50d, 50d) picks a height of 40 on iOS
            // and 50 on Android and Windows Phone. The border shares the background colour, so its
            // 0.5 width does not show as a separate outline.
            wizardButtonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.TextColorProperty, Value = Color.White },
                    new Setter { Property = Button.BorderRadiusProperty, Value = 4 },
                    new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof (Button)) },
                    new Setter {Property = VisualElement.HeightRequestProperty, Value = Device.OnPlatform(40d, 50d, 50d) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Styles.ButtonBlue },
                    new Setter { Property = Button.BorderColorProperty, Value = Styles.ButtonBlue },
                    new Setter { Property = Button.BorderWidthProperty, Value = 0.5 },
                    new Setter { Property = Button.MarginProperty, Value = 0 },
                }
            };

            inputOuterWrapperStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Aqua }
                }
            };

            // Lays the wrapped children out in a horizontal row, 5 apart, filling the available
            // width.
            inputInnerWrapperStyle = new Style(typeof(StackLayout))
            {
                Setters =
                {
                    new Setter { Property = StackLayout.OrientationProperty, Value = StackOrientation.Horizontal },
                    new Setter { Property = StackLayout.SpacingProperty, Value = 5 },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Red },
                }
            };

            // Font size is the platform's Medium named size for labels, resolved at construction.
            inputLabelStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Color.White },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof (Label)) }
                }
            };

            // Transparent background lets the surrounding colour show behind the white text; the
            // placeholder is gray so it reads differently from entered text.
            inputEntryStyle = new Style(typeof(Entry))
            {
                Setters =
                {
                    new Setter { Property = Entry.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Medium, typeof (Entry)) },
                    new Setter { Property = Entry.TextColorProperty, Value = Color.White },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.Gray }
                }
            };
        }
    }
}
