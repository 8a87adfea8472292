/*
 * Registration and password-reset window: the user enters a mobile number, an SMS code and a
 * password twice. Every text or password change runs CheckInputReady, which enables RegisterBtn or
 * SetBtn and colours the tips. SendSmsBtn requests the code and starts a one-second
 * DispatcherTimer whose handler counts CodeInterval down on the resend label. Each password has a
 * plain TextBox and a PasswordBox, the eye buttons swap which of the two is visible, and every
 * check reads the visible one. On click, CheckInputPreBtn validates again, then UserNet.Register
 * or UserNet.ForgetPwd runs, and the window opens the next window and closes.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppStore.NetWork;
using AppStore.Utils;

namespace AppStore.WinPage
{
	public partial class RegisterWindow : Window
	{
		/// <summary>
		/// Null while no countdown runs; a new timer replaces it on each send and the handler
		/// clears it at zero.
		/// </summary>
		private DispatcherTimer CodeTimer;

		/// <summary>
		/// Seconds left on the resend label: SendSmsBtn sets it to 60 and each tick takes one off.
		/// </summary>
		private int CodeInterval;

		/// <summary>
		/// True while the plain PasswordInput is shown in place of PasswordSecInput; each click on
		/// the eye button flips it.
		/// </summary>
		private bool PasswordShow;

		private bool RePasswordShow;

		/// <summary>
		/// Set by the opener before showing. When true, the window is topmost and becomes the
		/// application's MainWindow, and a successful registration leads back to a login window
		/// instead of signing in.
		/// </summary>
		public bool LoginByOut;

		/// <summary>
		/// The toast is owned by this window and is shown before it receives the text.
		/// </summary>
		public void ShowToast(string info)
		{
			ToastWindow toastWindow = new ToastWindow
			{
				Owner = this
			};
			toastWindow.Show();
			toastWindow.ShowToast(info);
		}

		public RegisterWindow()
		{
			InitializeComponent();
			// Values 1 and 3 pick a packed icon; any other value keeps the icon set in XAML.
			if (PubDef.THESET == 1)
			{
				base.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
			}
			else if (PubDef.THESET == 3)
			{
				base.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
			}
		}

		/// <summary>
		/// Swaps the register button and title for the set button and title, and hides the
		/// agreement, since SetBtn never depends on AgreeCheck.
		/// </summary>
		public void SetThePassMode()
		{
			RegisterBtn.Visibility = Visibility.Hidden;
			SetBtn.Visibility = Visibility.Visible;
			RegTitle.Visibility = Visibility.Hidden;
			PassTitle.Visibility = Visibility.Visible;
			ResAgree.Visibility = Visibility.Hidden;
		}

		private void Grid_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				DragMove();
			}
		}

		private void SendSmsBtn(string mobile)
		{
			if (CodeTimer != null)
			{
				CodeTimer.Stop();
			}
			// The old timer is stopped before being replaced, so two timers never count the same
			// CodeInterval down together.
			CodeTimer = new DispatcherTimer();
			CodeTimer.Interval = new TimeSpan(0, 0, 1);
			CodeTimer.Tick += CodeTimerHander;
			CodeTimer.IsEnabled = true;
			// Trace: the label shows 60S, ticks show 59 down to 0, and one more tick restores the
			// send button, so the button stays hidden for about 61 seconds.
			CodeInterval = 60;
			CodeSendBtn.Visibility = Visibility.Hidden;
			CodeSendTime.Visibility = Visibility.Visible;
			CodeSendTime.Text = "重新发送(" + CodeInterval + "S)";
			UserNet.SendSms(mobile, 0);
		}

		public void CodeTimerHander(object sender, EventArgs e)
		{
			// At zero the timer stops and the field is cleared, so the next send builds a fresh
			// timer.
			if (CodeInterval == 0)
			{
				CodeTimer.Stop();
				CodeTimer = null;
				CodeSendBtn.Visibility = Visibility.Visible;
				CodeSendTime.Visibility = Visibility.Hidden;
			}
			else
			{
				CodeInterval--;
				CodeSendTime.Text = "重新发送(" + CodeInterval + "S)";
			}
		}

		private void CheckInputReady(string from)
		{
			// Both buttons start enabled and every failed check disables them, so a button ends
			// enabled only if no check failed; SetBtn ignores AgreeCheck.
			RegisterBtn.IsEnabled = true;
			SetBtn.IsEnabled = true;
			string mobile = MobileInput.Text;
			if (mobile == null || mobile.Length == 0)
			{
				RegisterBtn.IsEnabled = false;
				SetBtn.IsEnabled = false;
			}
			string code = CodeInput.Text;
			if (code == null || code.Length == 0)
			{
				RegisterBtn.IsEnabled = false;
				SetBtn.IsEnabled = false;
			}
			if (!AgreeCheck.IsChecked.GetValueOrDefault())
			{
				RegisterBtn.IsEnabled = false;
			}
			// Calls from the mobile, code and agreement fields stop here, so the password rules
			// and tip colours are applied only when a password field changed; CheckInputPreBtn
			// applies them again at click time.
			if (from.Equals("AgreeCheck") || from.Equals("CodeInput") || from.Equals("MobileInput"))
			{
				return;
			}
			string password = "";
			// Both the plain and the masked field are checked, but the eye buttons keep just one
			// visible. Lengths of 6 to 16 pass: "abc12" (5) turns the tip red (255,0,0) and
			// disables both buttons, while "abc123" turns it grey (153,153,153).
			if (PasswordInput.Visibility == Visibility.Visible)
			{
				password = PasswordInput.Text;
				if (password == null || password.Length == 0 || password.Length < 6 || password.Length > 16)
				{
					RegisterBtn.IsEnabled = false;
					SetBtn.IsEnabled = false;
					PasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(byte.MaxValue, 0, 0));
				}
				else
				{
					PasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153));
				}
			}
			if (PasswordSecInput.Visibility == Visibility.Visible)
			{
				password = PasswordSecInput.Password;
				if (password == null || password.Length == 0 || password.Length < 6 || password.Length > 16)
				{
					RegisterBtn.IsEnabled = false;
					SetBtn.IsEnabled = false;
					PasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(byte.MaxValue, 0, 0));
				}
				else
				{
					PasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153));
				}
			}
			string rePassword = "";
			if (RePasswordInput.Visibility == Visibility.Visible)
			{
				rePassword = RePasswordInput.Text;
				// The confirmation also has to equal the password read above: "abc123" against
				// "abc124" turns its tip red.
				if (rePassword == null || rePassword.Length == 0 || rePassword.Length < 6 || rePassword.Length > 16 || !rePassword.Equals(password))
				{
					RegisterBtn.IsEnabled = false;
					SetBtn.IsEnabled = false;
					RePasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(byte.MaxValue, 0, 0));
				}
				else
				{
					RePasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153));
				}
			}
			if (RePasswordSecInput.Visibility == Visibility.Visible)
			{
				rePassword = RePasswordSecInput.Password;
				if (rePassword == null || rePassword.Length == 0 || rePassword.Length < 6 || rePassword.Length > 16 || !rePassword.Equals(password))
				{
					RegisterBtn.IsEnabled = false;
					SetBtn.IsEnabled = false;
					RePasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(byte.MaxValue, 0, 0));
				}
				else
				{
					RePasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153));
				}
			}
		}

		private void MobileInput_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckInputReady("MobileInput");
		}

		private void CodeInput_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckInputReady("CodeInput");
		}

		private void PasswordInput_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckInputReady("PasswordInput");
		}

		private void RePasswordInput_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckInputReady("RePasswordInput");
		}

		private void AgreeCheck_Checked(object sender, RoutedEventArgs e)
		{
			CheckInputReady("AgreeCheck");
			// Once the box is checked it is disabled, so the agreement cannot be withdrawn
			// afterwards.
			AgreeCheck.IsEnabled = false;
		}

		private void BookClick_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// UseShellExecute is true so the URL opens in the default handler; .NET Core cannot
			// start a URL without it.
			Process.Start(new ProcessStartInfo(NetWorks.AUserPriUrl) { UseShellExecute = true });
		}

		private void PriClick_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Process.Start(new ProcessStartInfo(NetWorks.PriUrl) { UseShellExecute = true });
		}

		/// <summary>
		/// Returns the password when it has 6 to 16 characters and the confirmation equals it;
		/// otherwise it turns the matching tip red and returns null. The mobile and code are not
		/// checked here, because they gate whether the button is enabled.
		/// </summary>
		private string CheckInputPreBtn()
		{
			string password = "";
			if (PasswordInput.Visibility == Visibility.Visible)
			{
				password = PasswordInput.Text;
			}
			if (PasswordSecInput.Visibility == Visibility.Visible)
			{
				password = PasswordSecInput.Password;
			}
			if (password.Length < 6 || password.Length > 16)
			{
				PasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(byte.MaxValue, 0, 0));
				return null;
			}
			string rePassword = "";
			if (RePasswordInput.Visibility == Visibility.Visible)
			{
				rePassword = RePasswordInput.Text;
			}
			if (RePasswordSecInput.Visibility == Visibility.Visible)
			{
				rePassword = RePasswordSecInput.Password;
			}
			if (!rePassword.Equals(password))
			{
				RePasswordInputTip.Foreground = new SolidColorBrush(Color.FromRgb(byte.MaxValue, 0, 0));
				return null;
			}
			return password;
		}

		private void RegisterBtn_Click(object sender, RoutedEventArgs e)
		{
			string password = CheckInputPreBtn();
			if (password == null)
			{
				return;
			}
			// A null result leaves the window open with the input intact.
			UserInfo userInfo = UserNet.Register(MobileInput.Text, CodeInput.Text, password);
			if (userInfo != null)
			{
				// The registration data is not stored on this path: a centred login window with
				// the same owner takes over and the user signs in there.
				if (LoginByOut)
				{
					new LoginWindow
					{
						LoginByOut = LoginByOut,
						Owner = base.Owner,
						WindowStartupLocation = WindowStartupLocation.CenterScreen
					}.Show();
					Close();
					return;
				}
				UserUtils.UserInfo = userInfo;
				// The mobile and password are cached with LoginSet 0 after UserUtils.UserInfo is
				// set.
				UserUtils.SaveLogginInfoByCache(new LogginInfo
				{
					mobile = MobileInput.Text,
					password = password,
					LoginSet = 0
				});
				UserSetWindow userSetWindow = new UserSetWindow();
				// UserSetWindow is owned by the last MainWindow found; with none open, it has no
				// owner.
				foreach (Window window in System.Windows.Application.Current.Windows)
				{
					if (window is MainWindow)
					{
						userSetWindow.Owner = window;
					}
				}
				userSetWindow.Show();
				Close();
			}
		}

		private void SetBtn_Click(object sender, RoutedEventArgs e)
		{
			string password = CheckInputPreBtn();
			// && short-circuits, so ForgetPwd runs only with a valid password; a non-null result
			// counts as success and every open MainWindow gets ResetPasswordSuc.
			if (password != null && UserNet.ForgetPwd(MobileInput.Text, CodeInput.Text, password) != null)
			{
				foreach (Window window in System.Windows.Application.Current.Windows)
				{
					if (window is MainWindow)
					{
						((MainWindow)window).ResetPasswordSuc();
					}
				}
				Close();
			}
		}

		private void PassShowBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// CORLOR_SET 0 picks the "App" folder and any other value picks "Lian"; only the
			// open-eye icon uses it, and the closed icon comes from the Resource root.
			string colorDir = ((PubDef.CORLOR_SET == 0) ? "App" : "Lian");
			PasswordShow = !PasswordShow;
			if (PasswordShow)
			{
				PassShowBtn.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/" + colorDir + "/icon_eye_open.png"));
				// Visibility is switched before the text is copied, so the change event that the
				// copy fires runs CheckInputReady against the newly visible field.
				PasswordInput.Visibility = Visibility.Visible;
				PasswordSecInput.Visibility = Visibility.Hidden;
				PasswordInput.Focus();
				PasswordInput.Text = PasswordSecInput.Password;
				PasswordInput.SelectionStart = PasswordInput.Text.Length;
			}
			else
			{
				PassShowBtn.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/icon_eye_close.png"));
				PasswordInput.Visibility = Visibility.Hidden;
				PasswordSecInput.Visibility = Visibility.Visible;
				PasswordSecInput.Focus();
				PasswordSecInput.Password = PasswordInput.Text;
				// PasswordBox has no public caret property, so its non-public Select(start,
				// length) is invoked by reflection to put the caret after the last character.
				PasswordSecInput.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(PasswordSecInput, new object[2]
				{
					PasswordSecInput.Password.Length,
					0
				});
			}
		}

		private void RePassShowBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			string colorDir = ((PubDef.CORLOR_SET == 0) ? "App" : "Lian");
			RePasswordShow = !RePasswordShow;
			if (RePasswordShow)
			{
				RePassShowBtn.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/" + colorDir + "/icon_eye_open.png"));
				RePasswordInput.Visibility = Visibility.Visible;
				RePasswordSecInput.Visibility = Visibility.Hidden;
				RePasswordInput.Focus();
				RePasswordInput.Text = RePasswordSecInput.Password;
				RePasswordInput.SelectionStart = RePasswordInput.Text.Length;
			}
			else
			{
				RePassShowBtn.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/icon_eye_close.png"));
				RePasswordInput.Visibility = Visibility.Hidden;
				RePasswordSecInput.Visibility = Visibility.Visible;
				RePasswordSecInput.Focus();
				RePasswordSecInput.Password = RePasswordInput.Text;
				RePasswordSecInput.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(RePasswordSecInput, new object[2]
				{
					RePasswordSecInput.Password.Length,
					0
				});
			}
		}

		private void PasswordSecInput_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// An empty box shows the "PasswordHintText" resource as its background; typing clears
			// the background to null.
			if (PasswordSecInput.Password.Length == 0)
			{
				PasswordSecInput.SetValue(System.Windows.Controls.Control.BackgroundProperty, System.Windows.Application.Current.Resources["PasswordHintText"]);
			}
			else
			{
				PasswordSecInput.Background = null;
			}
			CheckInputReady("PasswordSecInput");
		}

		private void RePasswordSecInput_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (RePasswordSecInput.Password.Length == 0)
			{
				RePasswordSecInput.SetValue(System.Windows.Controls.Control.BackgroundProperty, System.Windows.Application.Current.Resources["PasswordHintText"]);
			}
			else
			{
				RePasswordSecInput.Background = null;
			}
			CheckInputReady("RePasswordSecInput");
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Exactly one of the two agreement link groups is shown.
			bool aiShow = AiPcPlugs.CheckAiPcShow();
			BooksNormal.Visibility = ((!aiShow) ? Visibility.Visible : Visibility.Collapsed);
			BooksAi.Visibility = (aiShow ? Visibility.Visible : Visibility.Collapsed);
			base.Topmost = LoginByOut;
			if (LoginByOut)
			{
				System.Windows.Application.Current.MainWindow = this;
			}
		}

		private void CloseBtn_Click(object sender, RoutedEventArgs e)
		{
			// Closing returns to a login window with the same LoginByOut and owner; it is centred
			// on screen only when LoginByOut is true.
			LoginWindow loginWindow = new LoginWindow
			{
				LoginByOut = LoginByOut,
				Owner = base.Owner
			};
			if (LoginByOut)
			{
				loginWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			loginWindow.Show();
			Close();
		}

		private void CodeSendBtn_Click(object sender, RoutedEventArgs e)
		{
			string mobile = MobileInput.Text;
			// An empty mobile number does nothing, and there is no format check before sending.
			if (mobile != null && mobile.Length != 0)
			{
				SendSmsBtn(mobile);
			}
		}

		private void UsrBookClick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start(new ProcessStartInfo(NetWorks.BookUrl) { UseShellExecute = true });
		}

		private void AiBookClick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start(new ProcessStartInfo(NetWorks.AiBookUrl) { UseShellExecute = true });
		}

		private void AiPriClick_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start(new ProcessStartInfo(NetWorks.AiPriUrl) { UseShellExecute = true });
		}
	}
}
