/*
 * Startup window that stands before the main window. On load it refuses to start when
 * Files.CheckDiskEmp(200L) reports true, sends the user to PemissionWindow while the Agreen
 * setting is empty, and otherwise requires a WebView2 runtime with major version 100 or higher.
 * When the runtime is missing or NeedInsWeb is set, a background thread installs it and waits,
 * then hands control back to the UI thread. StartMainPage finally opens MainWindow and closes the
 * splash.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppStore.Properties;
using AppStore.Utils;
using Microsoft.Web.WebView2.Core;

namespace AppStore.WinPage
{
	public partial class SplashWindow : Window
	{
		/// <summary>
		/// When set before loading, the install path runs even if the runtime check passes.
		/// </summary>
		public bool NeedInsWeb;

		public SplashWindow()
		{
			InitializeComponent();
			System.Windows.Application.Current.MainWindow = this;
			if (PubDef.THESET == 1)
			{
				base.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
			}
			else if (PubDef.THESET == 3)
			{
				base.Icon = new BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// When this reports true, a toast says the system disk has too little space and the
			// splash closes without opening another window.
			if (Files.CheckDiskEmp(200L))
			{
				System.Windows.Application.Current.MainWindow = this;
				ToastWindow toastWindow = new ToastWindow();
				toastWindow.Show();
				toastWindow.ShowToastTop("系统盘空间不足，无法正常启动");
				Close();
			}
			else
			{
				System.Windows.Application.Current.MainWindow = this;
				CheckWebAndNextPre();
			}
		}

		private void CheckWebAndNextPre()
		{
			if (string.IsNullOrEmpty(Settings.Default.Agreen))
			{
				PemissionWindow pemissionWindow = new PemissionWindow();
				pemissionWindow.Show();
				Close();
			}
			else
			{
				CheckWebAndNext();
			}
		}

		private void CheckWebAndNext()
		{
			if (!CheckWebView() || NeedInsWeb)
			{
				System.Windows.MessageBox.Show("检测到您的电脑缺少程序运行必需组件或组件版本低，请按提示安装组件");
				// Waiting for the installer runs on its own thread so the UI stays responsive;
				// IsBackground keeps the thread from holding the process open.
				new Thread((ThreadStart)delegate
				{
					Thread.Sleep(100);
					try
					{
						// "runas" asks for elevation and WaitForExit blocks until the bootstrapper
						// ends; declining the elevation prompt also raises Win32Exception.
						Process.Start(new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "MicrosoftEdgeWebview2Setup.exe")
						{
							Verb = "runas",
							UseShellExecute = true
						}).WaitForExit();
						if (!CheckWebView())
						{
							// The bootstrapper was cancelled or failed: the user installs from the download page.
							DownloadWebView();
						}
					}
					catch (Win32Exception)
					{
						// No bootstrapper beside the program: the user installs from the download page.
						DownloadWebView();
					}
					// OK waits three seconds and checks again; any other answer closes the
					// application through CloseReal on the UI thread.
					while (!CheckWebView())
					{
						// Installing from the download page: OK checks again, Cancel quits.
						if (System.Windows.MessageBox.Show("组件尚未安装完成，请在打开的网页中下载安装后点击“确定”继续，点击“取消”退出", "", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
						{
							System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => ((App)System.Windows.Application.Current).CloseReal()));
							return;
						}
						Thread.Sleep(3000);
					}
					// StartMainPage touches windows, so it is queued to the UI thread's
					// dispatcher.
					System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => StartMainPage(true)));
				})
				{
					Name = "DownloadWebView",
					IsBackground = true
				}.Start();
			}
			else
			{
				StartMainPage(false);
			}
		}

		private static bool CheckWebView()
		{
			try
			{
				string availableBrowserVersionString = CoreWebView2Environment.GetAvailableBrowserVersionString();
				Files.SavelogsR("BrowserVersionString===>" + availableBrowserVersionString);
				if (string.IsNullOrWhiteSpace(availableBrowserVersionString))
				{
					return false;
				}
				string[] versionParts = availableBrowserVersionString.Split('.');
				if (versionParts.Length != 0)
				{
					// Only the major part counts: "120.0.2210.91" gives 120 and passes,
					// "99.0.1150.36" fails, and a part that is not a number throws and is caught
					// as false.
					return int.Parse(versionParts[0]) >= 100;
				}
			}
			catch (Exception ex)
			{
				Files.SavelogsR("BrowserVersionString===>" + ex.Message);
				return false;
			}
			return false;
		}

		private static void DownloadWebView()
		{
			try
			{
				Process.Start(new ProcessStartInfo("https://go.microsoft.com/fwlink/p/?LinkId=2124703") { UseShellExecute = true });
			}
			catch
			{
			}
		}

		private static void InstallWebView()
		{
			string checkDir = AppDomain.CurrentDomain.BaseDirectory + "check";
			using Process process = new Process();
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.FileName = checkDir + "\\MicrosoftEdgeWebview2Setup.exe";
			try
			{
				process.Start();
			}
			catch
			{
			}
		}

		private void StartMainPage(bool setUp)
		{
			// When ProMsg.CheckAndSendMsg, given the AppName resource, returns true, the splash
			// closes and no MainWindow is created.
			if (ProMsg.CheckAndSendMsg((string)FindResource("AppName"), 10086, ""))
			{
				Close();
				return;
			}
			System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
			{
				// The main window is shown before the splash closes; HasUpdateWeb is set only
				// after the install path.
				MainWindow mainWindow = new MainWindow();
				if (setUp)
				{
					mainWindow.HasUpdateWeb = true;
				}
				mainWindow.Show();
				Close();
			}));
		}
	}
}
