/*
 * Builds a reusable page body: a full-size vertical scroll view holding a logo, a centred text
 * column below it and a padded content stack, with a dark loading overlay stacked on top. The logo
 * comes either from an embedded resource or, asynchronously, from LogoController, and UpdateLogo
 * can replace it later. All image-source and overlay-visibility changes are posted to the main
 * thread, so callers may invoke them from background work.
 */
using System;
using PCLStorage;
using Xamarin.Forms;

namespace Ralletix.Mobile.Core.Extensions
{
    public class PageLayout : RelativeLayout
    {
        private StackLayout _loaderWrapper;

        public static double PaddingVal = 10;
        public Image Logo;
        public StackLayout TextWrapper;
        public StackLayout ContentLayout;

        public PageLayout(bool downloadedLogo)
        {
            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical
            };

            Children.Add(scrollView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            scrollView.Content = layout;

            var contentWrapper = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            layout.Children.Add(contentWrapper);

            Logo = new Image
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Aspect = Aspect.AspectFit
            };

            // SetLogo is async void and not awaited, so the constructor returns before the
            // downloaded source is applied.
            if (downloadedLogo)
            {
                SetLogo();
            }
            else
            {
                Logo.Source = ImageSource.FromResource("Ralletix.Mobile.Core.Images.logo.png");
            }

            int parentMaxWidth = 700;
            int logoMaxWidth = 600;

            // Below 700 wide the logo is half the parent width and starts at a quarter (400 gives
            // x 100, width 200); wider parents get a fixed 600, centred (1000 gives x 200).
            contentWrapper.Children.Add(Logo, Constraint.RelativeToParent(parent => parent.Width <= parentMaxWidth ? parent.Width / 4 :  parent.Width / 2 - logoMaxWidth/2), Constraint.Constant(35), Constraint.RelativeToParent(parent => parent.Width <= parentMaxWidth ? parent.Width / 2 : logoMaxWidth));

            TextWrapper = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Center,
            };

            // Width is two thirds of the parent and x centres it (600 gives width 400, x 100); y
            // follows the logo's bottom plus 40, so it moves when the logo resizes.
            contentWrapper.Children.Add(TextWrapper, Constraint.RelativeToParent(parent => parent.Width / 2 - parent.Width / 1.5 / 2), Constraint.RelativeToView(Logo, (parent, view) => view.Bounds.Bottom + 40), Constraint.RelativeToParent(parent => parent.Width / 1.5));

            ContentLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(24)
            };

            layout.Children.Add(ContentLayout);

            // Added to the root after the scroll view, so when visible it covers the whole page
            // and blocks touches beneath it.
            _loaderWrapper = new StackLayout
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 0.7),
                IsVisible = false,
                Orientation = StackOrientation.Vertical
            };

            var loader = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.White
            };

            _loaderWrapper.Children.Add(loader);
            Children.Add(_loaderWrapper, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width), Constraint.RelativeToParent(parent => parent.Height));
        }

        public void ToggleLoader(bool on)
        {
            // Posted to the main thread because visibility is a UI property and callers may be on
            // a worker thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                _loaderWrapper.IsVisible = on;
            });
        }

        private async void SetLogo()
        {
            var src = await LogoController.GetLogoSource();

            Device.BeginInvokeOnMainThread(() =>
            {
                Logo.Source = src;
            });
        }

        /// <summary>
        /// A non-empty uri triggers a background download; an empty or null uri restores the
        /// embedded default logo.
        /// </summary>
        public void UpdateLogo(string uri)
        {
            if (!string.IsNullOrEmpty(uri))
            {
                // On success the image is loaded from the local file named downloadedLogo.jpg; any
                // exception is caught and the current logo stays as it was.
                new System.Threading.Tasks.Task(async () =>
                {
                    try
                    {
                        await LogoController.UpdateLogo(uri);

                        var file = await FileSystem.Current.LocalStorage.GetFileAsync("downloadedLogo.jpg");

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Logo.Source = ImageSource.FromFile(file.Path);
                        });
                    }
                    catch (Exception)
                    {
                    }
                }).Start();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Logo.Source = ImageSource.FromResource("Ralletix.Mobile.Core.Images.logo.png");
                });
            }
        }
    }
}
