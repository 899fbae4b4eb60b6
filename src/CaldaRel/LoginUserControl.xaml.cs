/*
 * Hosts a WPF login panel inside a Windows Forms ElementHost and signs the user in to Magnet
 * Enterprise through a plugin loaded by reflection, optionally logging in to Magnet Live through
 * SSO first. InitializeMagnetEnterprisePlugin must run first so that LoginService exists. Both the
 * Login button and the auto-login in the Loaded handler go through DoLogin. StartLogin,
 * LoginSuccess, LoginFail and the logout handler change the login UI, the canLogin flag and the
 * shared TokenCache together, and cached refresh tokens are reused only while the entered user
 * name matches the cached one. Tokens are persisted on Dispose when remember-login is checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CaldaRel.MagnetLive;
using CaldaRel.SSO;
using VdcUi;
using WinForms = System.Windows.Forms;

namespace CaldaRel
{
	/// <summary>
	/// Interaction logic for LoginUserControl.xaml
	/// </summary>
	public partial class LoginUserControl : UserControl, IDisposable
	{
		private const string PluginName = "meSync";
		private const string NotLoggedInError = "You haven't yet logged in to Magnet Enterprise";
		/// <summary>
		/// Put into the password box when the Loaded handler logs in from saved tokens, so the box
		/// is not empty; LoginFail clears the box only if it still holds this value.
		/// </summary>
		private const string fakePassword = "password";

		private WinForms.Integration.ElementHost elementHost;
		/// <summary>
		/// Cleared by StartLogin and set again only by LoginFail and logout, so after a successful
		/// login DoLogin does nothing until the user logs out.
		/// </summary>
		private bool canLogin = true;
		/// <summary>
		/// Remember-login state saved when auto-login forces that box on, and restored when
		/// auto-login is turned off.
		/// </summary>
		private bool? prevRemeberLoginState = false;

		public IRemoteConnection LoginService { get; private set; }

		public LoginUserControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hosts the control in the given ElementHost and creates LoginService from the plugin;
		/// returns false when no plugin type could be created.
		/// </summary>
		public bool InitializeMagnetEnterprisePlugin(WinForms.Integration.ElementHost elementHost)
		{
			this.elementHost = elementHost;
			elementHost.Child = this;
			elementHost.Visible = true;

			InitializeLoginService();

			return LoginService != null;
		}

		public void Dispose()
		{
			(LoginService as IDisposable)?.Dispose();

			// Tokens are written to storage only when remember-login is checked; auto-login forces
			// that box on and disables it, so enabling auto-login also persists them.
			if (checkBoxRememberLogin.IsChecked.GetValueOrDefault(false))
			{
				TokenCache.Store();
			}
		}

		private static AuthenticationContext CreateAuthenticationContextFromCurrentConfiguration()
		{
			var configuration = Configuration.Current;
			return new AuthenticationContext()
			{
				AuthenticationUri = new Uri(configuration.AuthenticationUrl), 
				ClientId = configuration.ClientId, 
				ClientSecret = configuration.ClientSecret,
			};
		}

		private static Assembly LoadPlugin()
		{
			// The plugin DLL is expected beside the executing assembly; a load failure is logged
			// and yields null instead of throwing.
			var fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), PluginName + ".dll");
			Assembly plugin = null;
			try
			{
				plugin = Assembly.LoadFrom(fileName);
			}
			catch (Exception ex)
			{
				Logger.Error($"Could not load '{fileName}': {ex.ToString()}");
			}

			return plugin;
		}

		private void checkBoxLoginAutomatically_Checked(object sender, RoutedEventArgs e)
		{
			ApplicationSettings.SaveSetting(PluginName, "autologin", "yes");
			UpdateRememberLoginCheckbox();
		}

		private void checkBoxLoginAutomatically_Unchecked(object sender, RoutedEventArgs e)
		{
			ApplicationSettings.SaveSetting(PluginName, "autologin", "no");
			UpdateRememberLoginCheckbox();
		}

		private void UpdateRememberLoginCheckbox()
		{
			if (checkBoxLoginAutomatically.IsChecked == true)
			{
				prevRemeberLoginState = checkBoxRememberLogin.IsChecked;
				checkBoxRememberLogin.IsChecked = true;
				checkBoxRememberLogin.IsEnabled = false;
			}
			else
			{
				checkBoxRememberLogin.IsChecked = prevRemeberLoginState;
				checkBoxRememberLogin.IsEnabled = true;
			}
		}

		private async void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Auto-login needs the saved ME refresh token and, when Live export is enabled, the
			// SSO refresh token as well; otherwise only the user name and title are prefilled.
			if (ApplicationSettings.GetSetting(PluginName, "autologin", "no") == "yes")
			{
				checkBoxLoginAutomatically.IsChecked = true;
				TokenCache.Load();
				if (TokenCache.Username != null)
				{
					textBlockUserName.Text = TokenCache.Username;
				}

				textBlockTitle.Text = "Login" + Configuration.Current.ServerSuffix;

				if (TokenCache.MERefreshToken != null && (!MagnetLiveHelper.ExportIsEnabled || TokenCache.SSORefreshToken != null))
				{
					passwordBox.Password = fakePassword;

					await DoLogin().ConfigureAwait(true);
				}
			}
		}

		private void Button_RegisterClick(object sender, RoutedEventArgs e)
		{
			Process.Start(CaldaRel.SSO.Configuration.Current.RegisterUserUrl);
		}

		private void Logout_OnClick(object sender, RoutedEventArgs e)
		{
			LoginService?.logout();

			TokenCache.LiveAccesToken = null;

			Logout.Visibility = Visibility.Hidden;
			Login.Visibility = Visibility.Visible;
			textBlockUserName.IsEnabled = true;
			passwordBox.IsEnabled = true;
			textBlockStatus.Text = string.Empty;
			canLogin = true;
		}

		private async void Login_OnClick(object sender, RoutedEventArgs e)
		{
			await DoLogin().ConfigureAwait(true);
		}

		private void LoginSuccess()
		{
			textBlockStatus.Text = "Logged in";
			TokenCache.Username = textBlockUserName.Text;
			Login.Visibility = Visibility.Hidden;
			Logout.Visibility = Visibility.Visible;
		}

		private void LoginFail(string message)
		{
			canLogin = true;
			textBlockStatus.Text = string.Format("Login error:{0}", message);
			textBlockUserName.IsEnabled = true;
			passwordBox.IsEnabled = true;
			TokenCache.SSORefreshToken = null;
			TokenCache.MERefreshToken = null;
			TokenCache.Username = null;
			TokenCache.LiveAccesToken = null;
			if (passwordBox.Password == fakePassword)
			{
				passwordBox.Password = string.Empty;
			}
		}

		private void InitializeLoginService()
		{
			Assembly plugin = LoadPlugin();
			// The first type in the plugin that is assignable to IRemoteConnection is created
			// through its parameterless constructor; if there is none, LoginService stays null.
			var loginServiceType = plugin?.GetTypes().FirstOrDefault(type => typeof(IRemoteConnection).IsAssignableFrom(type));
			if (loginServiceType != null)
			{
				LoginService = (IRemoteConnection)Activator.CreateInstance(loginServiceType);
			}
		}

		private async Task DoLogin()
		{
			if (LoginService != null && canLogin)
			{
				StartLogin();

				// Live login runs first, and a failure there stops before Magnet Enterprise is
				// tried.
				if (MagnetLiveHelper.ExportIsEnabled)
				{
					var result = await LoginToLive().ConfigureAwait(true);
					if (!result.Item1)
					{
						LoginFail(result.Item2);
						return;
					}
				}

				if (LoginService == null)
				{
					LoginFail("No Magnet Enterprise plugin");
					return;
				}

				LoginToMagnetEnterprise();
			}
		}

		private void StartLogin()
		{
			canLogin = false;
			textBlockStatus.Text = "Logging in, please wait...";
			textBlockUserName.IsEnabled = false;
			passwordBox.IsEnabled = false;
		}

		/// <summary>
		/// Chains SSO authentication, transfer of the access token to the Live client id, and
		/// exchange for a Live access token; the SSO refresh token is cached as soon as
		/// authentication succeeds. Any exception becomes a false result with a fixed message, so
		/// the details are not shown.
		/// </summary>
		private async Task<Tuple<bool, string>> LoginToLive()
		{
			try
			{
				var context = CreateAuthenticationContextFromCurrentConfiguration();
				var result = await AuthenticateUser(context).ConfigureAwait(true);
				TokenCache.SSORefreshToken = result.RefreshToken;
				var meToken = await context.TransferTokenAsync(result.AccessToken, Configuration.Current.LiveServiceClientId).ConfigureAwait(true);
				var liveToken = await MagnetLiveHelper.GetLiveAccessToken(meToken).ConfigureAwait(true);
				TokenCache.LiveAccesToken = liveToken;

				return Tuple.Create(true, string.Empty);
			}
			catch (Exception)
			{
				return Tuple.Create(false, "Cannot login to Magnet Live");
			}
		}

		private Task<AuthenticationResult> AuthenticateUser(AuthenticationContext context)
		{
			// The refresh flow is used only when the typed user name equals the cached one, so a
			// different user always goes through the password flow.
			if (TokenCache.SSORefreshToken != null && textBlockUserName.Text == TokenCache.Username)
			{
				return context.RefreshFlowAsync(TokenCache.SSORefreshToken);
			}

			else
			{
				return context.PasswordFlowAsync(textBlockUserName.Text, passwordBox.Password);
			}
		}

		private void LoginToMagnetEnterprise()
		{
			LoginService.connectUrl = Configuration.Current.MagnetEnterpriseApiUrl;
			// Follows the same rule as the SSO step: the ME refresh token is reused only for the
			// cached user; either way MagnetEnterpriseEndLogin is the completion callback.
			if (TokenCache.MERefreshToken != null && textBlockUserName.Text == TokenCache.Username)
			{
				LoginService.asyncLogin(TokenCache.MERefreshToken, MagnetEnterpriseEndLogin);
			}

			else
			{
				LoginService.asyncLogin(textBlockUserName.Text, passwordBox.Password, MagnetEnterpriseEndLogin);
			}
		}

		private void MagnetEnterpriseEndLogin(bool succeeded, string info)
		{
			if (!succeeded)
			{
				Logger.Error(info);
				// UI changes go through the dispatcher with Invoke because the callback comes from
				// the plugin and may not run on the UI thread.
				Login.Dispatcher.Invoke(new Action(() => LoginFail(info)));
				return;
			}

			// The plugin's refresh token is cached before the UI shows success.
			TokenCache.MERefreshToken = LoginService.RefreshToken;
			Login.Dispatcher.Invoke(new Action(LoginSuccess));
		}
	}
}
