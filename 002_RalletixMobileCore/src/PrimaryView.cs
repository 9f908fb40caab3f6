/*
 * Hosts the tenant web site in a full-screen web view and stacks modal pages above it for loading,
 * device pairing and login. The constructor pushes a shared loading page and builds the layout.
 * Pairing, either from a scanned code or from manual entry, runs through PairingController, and on
 * success PairingPageCompleted signs the device in by loading a new web view on the sign-in URL.
 * The web view's navigation events then drive the rest: they toggle a spinner overlay, catch
 * redirects to the tenant login page, start app downloads and send external links to the system
 * browser. Private flags such as _signingIn, _loggedIn and _revoking, together with static App
 * flags, carry state between these handlers. UI changes are marshalled to the main thread, and
 * ClearModalStack trims the modal stack before each new page is pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;

using Ralletix.Mobile.Core;
using Ralletix.Mobile.Core.Extensions;
using Ralletix.Mobile.Core.Pages;
using Ralletix.Mobile.Core.DTOs;

namespace Ralletix.Mobile.Core
{
    /// <summary>
    /// Root page of the app; every other screen is shown as a modal page pushed on its Navigation.
    /// </summary>
    public class PrimaryView : ContentPage
    {
        #region Private Variables

        /// <summary>
        /// Login replaces this with a new instance each time, so the navigation handlers are
        /// attached again to each new view.
        /// </summary>
        private ExtendedWebView _webView;
        private ActivityIndicator _loadingIndicator;
        private AbsoluteLayout _loadingWrapper;
        /// <summary>
        /// True while a device sign-in request is loading; it blocks Login from starting a second
        /// request and is cleared in w_Navigated, or straight away when an auth cookie already
        /// exists.
        /// </summary>
        private bool _signingIn;
        private StackLayout _webViewWrapper;
        /// <summary>
        /// Decides whether ChangeUri and AppendToCurrentUrl navigate directly or route through
        /// Login first.
        /// </summary>
        private bool _loggedIn;
        /// <summary>
        /// While true, w_ExtendedNavigating skips its redirect handling, so the logout navigation
        /// started by RevokeAccess is not intercepted. LoginDevice and PairingPageCompleted reset
        /// it.
        /// </summary>
        private bool _revoking;
        private string _postLoginPage;
        /// <summary>
        /// Kept so ShowLoginPage can reuse an open login page; ClearModalStack nulls it when it
        /// pops a login page.
        /// </summary>
        private LoginPage _loginpage;
        private bool _isNavigating;
        /// <summary>
        /// One-shot flag set by RevokeAccess and consumed by the next w_Navigated, which then shows
        /// the pairing page.
        /// </summary>
        private bool _showPairingPageAfterNav;
        private bool _manuallyRevoked;
        /// <summary>
        /// Last successfully loaded URL, with any pending _appendUrl suffix stripped; used for
        /// fragment comparison and by AppendToCurrentUrl.
        /// </summary>
        private string _currentUrl;
        /// <summary>
        /// Suffix requested before login finished; w_Navigated applies it once sign-in completes.
        /// </summary>
        private string _appendUrl;
        /// <summary>
        /// Single instance reused for every loading display; ClearModalStack recognises it by
        /// reference and never pops it.
        /// </summary>
        private LoadingPage _loadingPage;

        #endregion

        #region Basic Form Setup

        /// <summary>
        /// Shows the loading page before the layout exists, so the user sees progress text while
        /// the web view is being built.
        /// </summary>
        public PrimaryView()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Style = App.Styles.NavigationBarStyle;

            _loadingPage = new LoadingPage(Ralletix.Mobile.Core.Language.Strings.InitialisingApp);
            ShowLoadingPage();

            SetUpLayout();
        }

        #endregion

        #region Pairing Functionality

        public void UpdateLoadingText(string newText)
        {
            _loadingPage.UpdateText(newText);
        }

        /// <summary>
        /// Pushes the shared loading page unless a LoadingPage is already on the modal stack. When
        /// showPairingAfter is set, the pairing page is shown on top once the push has finished, or
        /// straight away if the loading page was already present.
        /// </summary>
        public void ShowLoadingPage(bool showPairingAfter = false)
        {
            Device.BeginInvokeOnMainThread(
            () =>
			{
                bool isAlreadyViewed = false;
			    // A LoadingPage anywhere in the stack counts as already visible, so a second copy
			    // is never pushed.
			    foreach(var p in Navigation.ModalStack)
                {
                    if(p is LoadingPage)
                    {
                        isAlreadyViewed = true;
                        if(showPairingAfter)
                        {
                            ShowPairingPage();
                        }
                        return;
                    }
                }

                // Reaching this point means no LoadingPage was found in the stack.
                if (showPairingAfter)
                {
                    try
                    {
                        // The continuation runs on a pool thread, so it hops back to the main
                        // thread before touching pages; pushing first keeps the pairing page above
                        // the loading page.
                        Navigation.PushModalAsync(_loadingPage, false)
                                  .ContinueWith((Task t) =>
                                  {
                                      Device.BeginInvokeOnMainThread(
                                      () =>
                                      {
                                          ShowPairingPage(false).ContinueWith((Task y) =>
                                                                {
                                                                    Device.BeginInvokeOnMainThread(
                                                                    () =>
                                                                    {
                                                                        return;
                                                                    });
                                                                    return;
                                                                });
                                          return;
                                      });
                                      return;
                                  });
                    }
                    catch(Exception ex){ }
                }
                else if(!isAlreadyViewed)
                {
                    try
                    {
                        Navigation.PushModalAsync(_loadingPage, false)
                                  .ContinueWith((Task t) =>
                                  {
                                      Device.BeginInvokeOnMainThread(
                                      () =>
                                      {
                                          return;
                                      });
                                      return;
                                  });
                    }
                    catch (Exception ex) { }
                }
                return;
			});
        }

        /// <summary>
        /// Does nothing until App.canHideLoader is set, which w_Navigated does after the first page
        /// load, so the loader cannot be dismissed before the site has loaded once.
        /// </summary>
        public void HideLoadingPage()
        {
            if (App.canHideLoader)
            {
                Device.BeginInvokeOnMainThread(
                () =>
                {
                    // Pops only when the top modal is a LoadingPage, so a pairing or login page on
                    // top is never removed by mistake.
                    if (this.Navigation.ModalStack.Count > 0 && (this.Navigation.ModalStack[this.Navigation.ModalStack.Count - 1] is LoadingPage))
                    {
                        try
                        {
                            this.Navigation.PopModalAsync(false);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Resets App.isRevoking and trims the modal stack down to an existing pairing page or the
        /// loading page. It then either refreshes the messages on that pairing page or builds a new
        /// one, choosing the scanning page when the device reports a camera and the manual page
        /// otherwise.
        /// </summary>
        public async Task ShowPairingPage(bool manuallyRevoked = false, string errorMessage = null)
        {
            App.isRevoking = false;
            UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.Loading);
            _loginpage = null;
            await ClearModalStack(false, false);

            // Example: stack [LoadingPage, PairingNavigationPage]; ClearModalStack(false, false)
            // stops at the pairing page, so index 1 matches and only its messages are updated
            // instead of pushing a duplicate.
            if (Navigation.ModalStack.Count > 1 && Navigation.ModalStack[1] is PairingNavigationPage)
            {
                PairingNavigationPage p = Navigation.ModalStack[1] as PairingNavigationPage;
                var pairingPage = p.GetRoot() as PairingPage;
                pairingPage.ShowMessages(manuallyRevoked, errorMessage);
            }
            else
            {
                PairingPage pairingPage;
                if (DependencyService.Get<ICameraDetector>().HasCamera())
                {
                    pairingPage = new ScanningPairingPage(this);
                }
                else
                {
                    pairingPage = new ManualPairingPage(this, true);
                }
                PairingNavigationPage navPage = new PairingNavigationPage(pairingPage);
				try
				{
                    Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        try
                        {
                            // Messages are shown after the push completes so they appear on a page
                            // that is already visible.
                            Navigation.PushModalAsync(navPage, false)
                                      .ContinueWith((Task t) =>
                                      {
                                          Device.BeginInvokeOnMainThread(
                                          () =>
                                          {
                                              pairingPage.ShowMessages(manuallyRevoked, errorMessage);
                                              return;
                                          });
                                          return;
                                      });
                        }
                        catch (Exception ex) { }
                        return;
                    });
				}
				catch (Exception ex) { }
            }
            return;
        }

        /// <summary>
        /// Proceeds only when pairing has stored an AccessGuid different from Guid.Empty. It clears
        /// every modal page down to the loading page, switches the loading text and starts sign-in
        /// with no return URL.
        /// </summary>
        public void PairingPageCompleted()
        {
            if (Settings.AccessGuid != Guid.Empty)
            {
                ClearModalStack(false, true);
				ShowLoadingPage();
				UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.LoggingYouIn);
				Settings.PairingInProgress = false;
				_loginpage = null;
                _revoking = false;
                // _revoking was reset just above so that the navigation handler processes the
                // sign-in redirects again.
                Login(null);
                RegisterForNotifications();
            }
        }

        /// <summary>
        /// After the modal stack is cleared, a pool task blocks on the pairing request so the
        /// network call stays off the UI thread. The result is then marshalled back: success
        /// finishes pairing, and failure re-shows the pairing page with the server's message. When
        /// the DTO is null, no further step is taken.
        /// </summary>
        public async void ProcessScannedCode(Result result)
        {
            UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.ProcessingCode);
            await ClearModalStack(false, true)
                   .ContinueWith((t) =>
                   {
                       Device.BeginInvokeOnMainThread(
                       () =>
                       {
                           Task pairingTask = new Task(() =>
                           {
                                PairingController pairingController = new PairingController();
                                // result.Text is the decoded QR content handed to the controller.
                                PairingResultDTO resultDto = pairingController.GetDtoFromQRResult(result.Text).Result;

                                if (resultDto != null)
                                {
                                    Device.BeginInvokeOnMainThread(
                                    () =>
                                    {
										if (resultDto.Success)
										{
											PairingPageCompleted();
										}
                                        else
                                        {
                                            //Show error nag and restart.
                                            ShowPairingPage(false, resultDto.Message);
                                        }
                                        return;
                                    });
                                }
                                return;
                           });
                           pairingTask.Start();
                           return;
                       });
                       return;
                   });
            return;
        }

        /// <summary>
        /// Validates the code first and then the URL, and re-shows the pairing page with a specific
        /// message for each failure, before any server call is made. A valid pair is submitted on a
        /// pool task, and the result is handled exactly as in ProcessScannedCode.
        /// </summary>
        public async Task SubmitManual(string url, string code)
        {
            UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.PairingDevice);
            await ClearModalStack(false, true)
                   .ContinueWith((t) =>
                   {
                           Device.BeginInvokeOnMainThread(
                           () =>
                           {
                               if(string.IsNullOrEmpty(code))
								{
									ShowPairingPage(false, Ralletix.Mobile.Core.Language.Strings.PairingInvalidCode);
									return;
								}
								// A URL made only of whitespace is rejected here as well.
								if(string.IsNullOrEmpty(url) || string.IsNullOrWhiteSpace(url))
								{
									ShowPairingPage(false, Ralletix.Mobile.Core.Language.Strings.PairingInvalidUrl);
									return;
								}
                               Task pairingTask = new Task(() =>
                               {
                                    PairingController pairingController = new PairingController();
                                    PairingResultDTO resultDto = pairingController.ManualInputSubmit(code, url).Result;

                                    if (resultDto != null)
                                    {
                                        Device.BeginInvokeOnMainThread(
                                        () =>
                                        {
                                            if (resultDto.Success)
                                            {
                                                PairingPageCompleted();
                                            }
                                            else
                                            { 
                                                //Show error nag and restart.
                                                ShowPairingPage(false, resultDto.Message);
                                            }
                                        });
                                    }
                                    return;
                               });
                               pairingTask.Start();
                               return;
                           });
                       return;
                   });
            return;
        }

        #endregion

        #region Logging In / Redirecting

        /// <summary>
        /// True when the top modal page is a login page or its navigation wrapper.
        /// </summary>
        public bool IsUserOnLoginPage()
        {
            return (this.Navigation.ModalStack.Count > 0 && (this.Navigation.ModalStack[this.Navigation.ModalStack.Count - 1] is LoginPage || this.Navigation.ModalStack[this.Navigation.ModalStack.Count - 1] is LoginNavigationPage));
        }

        /// <summary>
        /// Clears all modal pages down to the loading page, then lets App.ValidateAccessAndAct
        /// decide on the main thread whether the device may sign in.
        /// </summary>
        public void LoginPageCompleted()
        {
            UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.LoginPage_CheckingAccess);
            ClearModalStack(false, true);
            Device.BeginInvokeOnMainThread(
            () =>
			{
                if(App.ValidateAccessAndAct(true))
                {
                    LoginDevice();
                }
                return;
			});
        }

        /// <summary>
        /// Signs in with no return URL, registers for notifications and refreshes branding on a
        /// background task that nothing waits for.
        /// </summary>
        public void LoginDevice()
        {
            UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.LoggingYouIn);
            _loginpage = null;
            _revoking = false;
            Login();

            RegisterForNotifications();

            //Try to reissue new logo
            new Task(() =>
            {
                LogoController.UpdateBrandingInfo();
                return;
            }).Start();
            return;
        }

        /// <summary>
        /// Posts the encrypted access DTO, form-encoded, to the tenant's RevokeDeviceAccess
        /// endpoint. A non-success status or an exception only shows an alert. App.RevokeAccess
        /// runs in every case, including when no tenant URL is set, so local access is removed even
        /// if the server could not be reached.
        /// </summary>
        public async void ManuallyUnpair()
        {
            UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.UnpairingDevice);
            await ClearModalStack(false, true);
            string url = Ralletix.Mobile.Core.Extensions.UrlHelper.GetTenantUrl();
            if(!string.IsNullOrEmpty(url))
            {
                string encryptedSerialisedDto = App.GetEncryptedSerialisedAccessDto();

                var values = new Dictionary<string, string>
                {
                   { "accessDto", encryptedSerialisedDto }
                };

                var content = new FormUrlEncodedContent(values);

                try
                {
                    var client = new Ralletix.Mobile.Core.Extensions.HttpService().CreateHttpClient();
                    client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                    var response = await client.PostAsync(url + "/Pairing/RevokeDeviceAccess", content);
                    if (!response.IsSuccessStatusCode)
                    {
                        ShowAlertOnMainThread(Ralletix.Mobile.Core.Language.Strings.ThereWasAnErrorWhenContactingTheServer);
                    }
                }
                catch(Exception ex)
                {
                    ShowAlertOnMainThread(Ralletix.Mobile.Core.Language.Strings.ThereWasAnErrorWhenContactingTheServer);
                }
            }
            App.RevokeAccess(true, true, false);
        }

        private void ShowAlertOnMainThread(string msg)
        {
            Device.BeginInvokeOnMainThread(
            () =>
			{
				DisplayAlert("Oak", msg, Ralletix.Mobile.Core.Language.Strings.OK);
                return;
			});
        }

        /// <summary>
        /// Trims the modal stack down to any login page. If one survived, _loginpage is still set,
        /// and that page is reused with the new message. Otherwise a new login page is created,
        /// pushed, given the message once the push completes, and notifications are registered.
        /// </summary>
        public async Task ShowLoginPage(string displayMessage = null)
        {
            App.isRevoking = false;
            bool createPage = true;
            await ClearModalStack(true, false);

            try
            {
                if (_loginpage != null)
                {
                    createPage = false;
                    HideLoadingPage();
                    _loginpage.ShowAlert(displayMessage);
                }
            }
            catch (Exception)
            {
                createPage = true;
            }

            if (createPage)
            {
                Device.BeginInvokeOnMainThread(
                () =>
				{
					_loginpage = new LoginPage(this);
					LoginNavigationPage navPage = new LoginNavigationPage(_loginpage);
					try
					{
						Navigation.PushModalAsync(navPage, false)
						.ContinueWith((Task t) =>
						{
							Device.BeginInvokeOnMainThread
							(
								() =>
								{
									_loginpage.ShowAlert(displayMessage);
									return;
								});
							return;
						});
					}
					catch (Exception ex) { }
					RegisterForNotifications();
					return;
                });
            }
        }

        /// <summary>
        /// Shows the spinner overlay and clears modal pages down to the loading page; w_Navigated
        /// later checks App.NavigatingToNotification to finish the job.
        /// </summary>
        public void StartNotificationNavigation()
        {
            ShowLoading(true);
            UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.GettingNotificationReference);
            ClearModalStack(false, true);
        }

        /// <summary>
        /// Pops modal pages from the top down and stops at the first page it must keep. That page
        /// is the login page when WantLoginPage is set, the pairing page when it is not, and this
        /// view's own loading page in every case; clearAll disables the first two stops. Example:
        /// stack [Loading, PairingNav, LoginNav] with (false, true) pops LoginNav, nulling
        /// _loginpage, then pops PairingNav and stops at Loading. With (true, false) it stops at
        /// once on LoginNav.
        /// </summary>
        public async Task ClearModalStack(bool WantLoginPage, bool clearAll)
        {
            for (int i = Navigation.ModalStack.Count - 1; i >= 0; i--)
            {
                if ((!clearAll && WantLoginPage && (Navigation.ModalStack[i] is LoginPage || Navigation.ModalStack[i] is LoginNavigationPage)) ||
                    (!clearAll && !WantLoginPage && Navigation.ModalStack[i] is PairingNavigationPage) ||
                    (Navigation.ModalStack[i] is LoadingPage && Navigation.ModalStack[i] == _loadingPage))
                {
                    break;
                }
                if (Navigation.ModalStack[i] is LoginPage || Navigation.ModalStack[i] is LoginNavigationPage)
                {
                    _loginpage = null;
                }
                try
                {
                    // Each pop is awaited so the stack count matches index i on the next pass.
                    await Navigation.PopModalAsync(false);
                }
                catch (Exception ex) { }
            }
        }

        #endregion

        #region WebView Management

        /// <summary>
        /// Marks the view as revoking so navigation handling is skipped. With a base URL it loads
        /// the tenant logout page to end the server session, and the following w_Navigated shows
        /// the pairing page through the one-shot flag. Without a URL it goes straight to the
        /// pairing page.
        /// </summary>
        public void RevokeAccess(string baseUrl, bool manual = false)
        {
            Device.BeginInvokeOnMainThread(
            () =>
			{
				_revoking = true;
				if (!string.IsNullOrEmpty(baseUrl))
				{
					_showPairingPageAfterNav = true;
					_manuallyRevoked = manual;
					_webView.Source = UrlHelper.ForceUrl(baseUrl) + "/Account/LogOut";
				}
				else
				{
					//Could not revoke the device - may be engaged without a tenant
					ShowPairingPage(manual);
				}
                return;
			});
        }

        private void RegisterForNotifications()
        {
            App.NotificationWrapper.Register();
            App.NotificationWrapper.ResetBadgeCount();
        }

        /// <summary>
        /// Starts only when an AccessGuid other than Guid.Empty is set and no sign-in is already
        /// running. With a stored auth cookie it loads postLoginUrl directly and marks the user
        /// logged in. Otherwise it loads the SigninDevice URL carrying the encrypted DTO and a
        /// return URL, and _signingIn stays true until w_Navigated.
        /// </summary>
        private void Login(string postLoginUrl = null)
        {
            if (Settings.AccessGuid != Guid.Empty && !_signingIn)
            {
                UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.LoggingYouIn);
                string encryptedSerialisedDto = App.GetEncryptedSerialisedAccessDto();
                _postLoginPage = postLoginUrl;
                _signingIn = true;
                string uri = string.Empty;
                if (!string.IsNullOrEmpty(Settings.AuthCookie))
                {
                    if (!string.IsNullOrEmpty(postLoginUrl))
                    {
                        uri = postLoginUrl;
                    }
                    _loggedIn = true;
                    _signingIn = false;
                }
                else
                {
                    // Example without a cookie and postLoginUrl "/Home/Index": the path becomes
                    // "/Account/SigninDevice?accessDto=<encoded DTO>&returnUrl=%2FHome%2FIndex",
                    // because both values go through WebUtility.UrlEncode.
                    uri = "/Account/SigninDevice?accessDto=" + WebUtility.UrlEncode(encryptedSerialisedDto);

                    if (string.IsNullOrEmpty(_postLoginPage))
                    {
                        uri = uri + "&returnUrl=" + string.Empty;
                    }
                    else
                    {
                        uri = uri + "&returnUrl=" + WebUtility.UrlEncode(_postLoginPage);
                    }
                }

                _webView = new ExtendedWebView()
                {
                    Source = UrlHelper.GetTenantUrl() + uri,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                _webView.Navigated += w_Navigated;
                // The second OnPlatform argument is the Android action, so the plain Navigating
                // event is wired only on Android, where w_Navigating forwards it as a click.
                Device.OnPlatform(
                    null,
                    () =>
                    {
                        _webView.Navigating += w_Navigating;
                        return;
                    },
                    null,
                    null);

                _webView.ExtendedNavigating += w_ExtendedNavigating;

                Device.BeginInvokeOnMainThread(
                () =>
                {
                    // The wrapper holds only the web view, so index 0 is the previous view, which
                    // is swapped for the new one.
                    _webViewWrapper.Children.RemoveAt(0);
                    _webViewWrapper.Children.Add(_webView);
                    return;
                });
            }
        }

        /// <summary>
        /// When logged in, navigates to the path relative to the tenant URL; otherwise signs in
        /// with the path as the return URL.
        /// </summary>
        public void ChangeUri(string uri)
        {
            if (_loggedIn)
            {
                Device.BeginInvokeOnMainThread(
                () =>
                {
                    _webView.Source = UrlHelper.GetTenantUrl() + uri;
                    return;
                });

            }
            else
            {
                Login(uri);
            }
        }

        /// <summary>
        /// Appends the suffix to the last loaded URL. Before login, the suffix is kept in
        /// _appendUrl and applied by w_Navigated after sign-in, and the next load strips it from
        /// _currentUrl again. Example: with page P loaded, appending S loads P+S, and w_Navigated
        /// then records P, so a second append of S does not stack.
        /// </summary>
        public void AppendToCurrentUrl(string uri)
        {
            if (_loggedIn)
            {
                Device.BeginInvokeOnMainThread(
                () =>
                {
                    _webView.Source = _currentUrl + uri;
                    return;
                });

            }
            else
            {
                _appendUrl = uri;
                Login();
            }
        }

        /// <summary>
        /// Builds two layers that fill the page: the web view wrapper, and above it a
        /// semi-transparent black overlay with a centred spinner that stays hidden until
        /// ShowLoading(true).
        /// </summary>
        private void SetUpLayout()
        {
            _webViewWrapper = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The first OnPlatform argument is the iOS action; only there does the wrapper get a
            // background colour and a 20-unit top padding.
            Device.OnPlatform(
                () =>
                {
                    _webViewWrapper.BackgroundColor = Styles.BackgroundColour;
                    _webViewWrapper.Padding = new Thickness(0, 20, 0, 0);
                    return;
                },
                null,
                null,
                null);

            _webView = new ExtendedWebView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _webViewWrapper.Children.Add(_webView);

            _loadingWrapper = new AbsoluteLayout()
            {
                BackgroundColor = Color.Black,
                Opacity = 0.7,
                IsVisible = false
            };
            _loadingIndicator = new ActivityIndicator()
            {
                Color = Color.White
            };
            // PositionProportional with 0.5, 0.5 centres the auto-sized spinner within the
            // overlay.
            _loadingWrapper.Children.Add(_loadingIndicator,
                                            new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize),
                                            AbsoluteLayoutFlags.PositionProportional);

            _webView.Navigated += w_Navigated;

            Device.OnPlatform(null,
                                        () =>
                                        {
                                            _webView.Navigating += w_Navigating;
                                            return;
                                        },
                                        null,
                                        null);
            _webView.ExtendedNavigating += w_ExtendedNavigating;

            AbsoluteLayout layout = new AbsoluteLayout();
            layout.Children.Add(_webViewWrapper, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);
            // Added after the wrapper so it draws on top of the web view.
            layout.Children.Add(_loadingWrapper, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.SizeProportional);


            Device.BeginInvokeOnMainThread(
            () =>
            {
                Content = layout;
                return;
            });
        }

        /// <summary>
        /// Toggles the overlay and the spinner's animation together on the main thread.
        /// </summary>
        public void ShowLoading(bool show)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _loadingWrapper.IsVisible = show;
                _loadingIndicator.IsRunning = show;
            });
        }

        /// <summary>
        /// Wraps Android's plain navigating event as a click navigation so all platforms share one
        /// handler.
        /// </summary>
        private void w_Navigating(object sender, WebNavigatingEventArgs e)
        {
            ExtendedWebViewNavigatingEventArgs ex = new ExtendedWebViewNavigatingEventArgs(ref e, true);
            w_ExtendedNavigating(sender, ex);
        }

        private void w_ExtendedNavigating(object sender, ExtendedWebViewNavigatingEventArgs e)
        {
            bool showLoading = true;

            if (e.eventArgs.Url.StartsWith(UrlHelper.GetTenantUrl()))
            {
                // A URL whose part before '#' equals the current page's is only a fragment jump,
                // so no loading overlay is shown; a tenant URL without '#' gets the overlay only
                // when it comes from a click.
                if (e.eventArgs.Url.Contains("#")
                    && !string.IsNullOrEmpty(_currentUrl))
                {
                    string urlBase = e.eventArgs.Url.Split('#')[0];
                    string currentBase = _currentUrl.Split('#')[0];

                    if (urlBase == currentBase)
                    {
                        showLoading = false;
                    }
                }
                else if (!e.fromClick)
                {
                    showLoading = false;
                }
            }
            else if (e.eventArgs.Url == "about:blank")
            {
                showLoading = false;
            }
            else if (!e.fromClick)
            {
                showLoading = false;
            }
            else if (!string.IsNullOrEmpty(e.eventArgs.Url) && !e.eventArgs.Url.StartsWith(UrlHelper.GetTenantUrl()))
            {
                showLoading = false;
            }


            if (showLoading)
            {
                ShowLoading(true);
            }

            if (!_revoking)
            {
                // A redirect to the tenant login page means the server session ended, so the
                // stored session is cleared and the web view is not allowed to show that page.
                if (e.eventArgs.Url.StartsWith(UrlHelper.GetTenantUrl() + "/Account/Login", StringComparison.OrdinalIgnoreCase))
                {
                    //User has been logged out or signed out
                    Settings.RemoveSession();

                    // An explicit logout cancels the load, marks the user logged out, blanks the
                    // web view and shows the native login page.
                    if (e.eventArgs.Url.ToLower().Contains("logout=true"))
                    {
                        _isNavigating = true;
                        e.eventArgs.Cancel = true;

                        _loggedIn = false;
                        UpdateLoadingText(Ralletix.Mobile.Core.Language.Strings.LoggingYouOut);

                        Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            ShowLoadingPage();

                            _webView.Source = new HtmlWebViewSource
                            {
                                Html = ""
                            };

                            ShowLoginPage();
                            return;
                        });
                    }
                    else
                    {
                        e.eventArgs.Cancel = true;
                        string returnUrl = string.Empty;

                        // Example: ".../Account/Login?ReturnUrl=%2FHome%2FIndex&x=1" is found
                        // case-insensitively, cut to "%2FHome%2FIndex&x=1", split at the first '&'
                        // and unescaped to "/Home/Index". A missing parameter gives -1, so the
                        // return URL stays empty.
                        int returnIndex = e.eventArgs.Url.ToLower().IndexOf("returnurl=");
                        if (returnIndex > 0)
                        {
                            returnIndex += "returnurl=".Length;
                            returnUrl = e.eventArgs.Url.Remove(0, returnIndex);
                            if (returnUrl.Contains("&"))
                            {
                                returnUrl = returnUrl.Split(new char[] { '&' }, 2)[0];
                            }

                            returnUrl = Uri.UnescapeDataString(returnUrl);
                            // An absolute tenant URL is cut back to its path, because Login
                            // prefixes the tenant URL itself.
                            if (returnUrl.StartsWith(UrlHelper.GetTenantUrl()))
                            {
                                returnUrl = returnUrl.Substring(UrlHelper.GetTenantUrl().Length);
                            }
                        }
                        Device.BeginInvokeOnMainThread(
                        () =>
                        {
                            ShowLoadingPage();
                            // Cleared first so the re-entry guard in Login lets the new sign-in
                            // run.
                            _signingIn = false;
                            Login(returnUrl);
                            return;
                        });
                    }
                }
                else if (e.eventArgs.Url.StartsWith("app://"))
                {
                    if (e.eventArgs.Url.StartsWith("app://download/"))
                    {
                        InitialiseDownload(e.eventArgs);
                    }

                }
                else if (
                    !e.eventArgs.Url.StartsWith(UrlHelper.GetTenantUrl()) && //Doesn't leave the domain name
                    e.eventArgs.Url != "about:blank" && //NOT 'about:blank', otherwise the LeftApplication occurs
                    !e.eventArgs.Url.StartsWith("app://"))
                {
                    // External links from a click are cancelled and opened by the system;
                    // non-click external loads go ahead inside the web view.
                    if (e.fromClick)
                    {
                        e.eventArgs.Cancel = true;
                        _isNavigating = false;
                        Device.OpenUri(new Uri(e.eventArgs.Url));
                    }
                }
                else
                {
                    _isNavigating = true;

                    // During sign-in, the first ordinary tenant navigation removes the loading
                    // page.
                    if (_signingIn)
                    {
                        HideLoadingPage();
                    }
                }
            }
        }

        /// <summary>
        /// Runs after every load. It hides the spinner overlay and, after a revoke, shows the
        /// pairing page once. Otherwise a successful load records the URL and completes any pending
        /// sign-in. The very first load also sets the auth cookies and enables HideLoadingPage.
        /// </summary>
        private void w_Navigated(object sender, WebNavigatedEventArgs args)
        {
            _isNavigating = false;
            ShowLoading(false);

            if (_showPairingPageAfterNav)
            {
                _showPairingPageAfterNav = false; //To stop loop.
                ShowPairingPage(_manuallyRevoked);
            }
            else
            {
                // Only a successful load counts; Cancel, Timeout and Failure do not.
                if (args.Result == WebNavigationResult.Success)
                {
                    _currentUrl = args.Url;

                    // Strips the pending suffix so _currentUrl stays the base page for later
                    // appends.
                    if (!string.IsNullOrEmpty(_appendUrl) && _currentUrl.EndsWith(_appendUrl))
                    {
                        _currentUrl = _currentUrl.Substring(0, _currentUrl.Length - _appendUrl.Length);
                        _appendUrl = string.Empty;
                    }
                    
                    if (_signingIn)
                    {
                        _signingIn = false;
                        _loggedIn = true; //This should only be hit if we successfully logged in.
                        Settings.HasAccess = true;

                        HideLoadingPage();

                        if (App.NavigatingToNotification)
                        {
                            App.NavigatingToNotification = false;
                            // A notification navigation started before sign-in needs the modal
                            // stack cleared once the site is ready.
                            ClearModalStack(false, true);
                        }

                        // The suffix requested before login was not part of this load, so it is
                        // applied now; the next load strips and clears it.
                        if (!string.IsNullOrEmpty(_appendUrl))
                        {
                            AppendToCurrentUrl(_appendUrl);
                        }
                    }
                }

                if (!App.initialiseLoginFinished)
                {
                    App.CustomCookieManager.SetAuthCookies();
                    App.initialiseLoginFinished = true;
                    App.canHideLoader = true;
                    // The loader stays up during a revoke so the pairing flow can take over from
                    // it.
                    if(!App.isRevoking)
                    {
                        HideLoadingPage();
                    }
                }
            }

            return;
        }

        private void InitialiseDownload(WebNavigatingEventArgs e)
        {
            e.Cancel = true;
            ShowLoading(true);
            string downloadUrl = e.Url;

            if (downloadUrl.StartsWith("app://download/"))
            {
                downloadUrl = e.Url.Remove(0, "app://download/".Length);
            }

            try
            {
                Task downloadTask = new Task(() =>
                {
                    App.CustomDownloadManager.DownloadFromUrl(downloadUrl);
                    return;
                });
                downloadTask.Start();

            }
            catch (Exception exception)
            {
            }
            ShowLoading(false);
            return;
        }

        #endregion

        /// <summary>
        /// Android's back button walks the web view's history first and returns true to consume the
        /// press; only when there is no history does the default handling run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_webView.CanGoBack)
            {
                _webView.GoBack();
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
