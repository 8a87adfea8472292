/*
 * Finds another running instance of this program in the same session and talks to it through
 * Windows messages. CheckAndSendMsg and GetHasRunProcess scan processes with the current process
 * name, keeping only those in the same session that started earlier. CheckAndSendMsg sends each
 * one a WM_COPYDATA string, while GetHasRunProcess returns one of them. InitMassge must run before
 * SendMessageTo(Process) or PostMessages, since both use the registered id held in msg.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using AppStore.Utils;

namespace AppStore.Utils
{
	internal class ProMsg
	{
		/// <summary>
		/// lpData is marshalled as an ANSI string pointer, so cbData must count its ANSI bytes plus
		/// the terminating zero.
		/// </summary>
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;

			public int cbData;

			[MarshalAs(UnmanagedType.LPStr)]
			public string lpData;
		}

        public const int WM_COPYDATA = 74;

        public const int WM_SETTEXT = 12;

        private const uint WM_CLOSE = 16u;

		/// <summary>
		/// Registered message id; zero until InitMassge runs.
		/// </summary>
		public static uint msg;

		private static string msgstr = "app-by-icon-start";

		/// <summary>
		/// 0xFFFF, the broadcast handle that posts to every top-level window.
		/// </summary>
		private static readonly int HWND_BROADCAST = 65535;

		[DllImport("user32.dll", EntryPoint = "FindWindow")]
		public static extern IntPtr FindWindow(string className, string winName);

		[DllImport("user32.dll", EntryPoint = "PostMessage", SetLastError = true)]
		private static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		public static extern IntPtr SendMessage(IntPtr hwnd, uint wMsg, IntPtr wParam, ref COPYDATASTRUCT lParam);
		
		[DllImport("user32.dll", EntryPoint = "SendMessageA")]
		private static extern int SendMessage(IntPtr hwnd, uint wMsg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(int hhwnd, uint msg, IntPtr wparam, IntPtr lparam);

		[DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern uint RegisterWindowMessage(string lpString);

        public static void InitMassge()
		{
			// RegisterWindowMessage returns the same id to every process that registers the same
			// string, so all instances agree on msg.
			msg = RegisterWindowMessage(msgstr);
		}

		//发送
		public static void SendMessageTo(Process pro)
		{
			// SendMessage blocks until the target window's thread has handled the message.
			SendMessage(pro.MainWindowHandle, msg, IntPtr.Zero, IntPtr.Zero);
		}
		
		public static void SendMessageTo(Process pro,int msgId,string msgData,string appName)
		{
			var hWnd = pro.MainWindowHandle;
			// A process with no main window reports handle zero, so the window is looked up by the
			// title appName instead.
			if (hWnd == IntPtr.Zero)//如果主窗体句柄为0
			{
				hWnd=FindWindow(null,appName);//按窗口标题获取主窗体句柄
			}
			
			// Counted in Encoding.Default bytes to match the ANSI marshalling of lpData, plus one
			// for the terminator. Example: "abc" is 3 bytes, so cbData is 4.
			int len = Encoding.Default.GetBytes(msgData).Length;
			
			COPYDATASTRUCT cdms = new COPYDATASTRUCT();
			cdms.dwData = (IntPtr)msgId;
			cdms.cbData = len+1;
			cdms.lpData = msgData;
			
			// The call is synchronous, so the marshalled string stays valid while the receiver
			// reads it.
			SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref cdms);
		}
		
		public static void SetTheFlag(Process pro,int msgId,string msgData,string appName) {
			SendMessageTo(pro, msgId, msgData, appName);
		}

		//群发
		protected static void PostMessages()
		{
			PostMessage(HWND_BROADCAST, msg, IntPtr.Zero, IntPtr.Zero);
		}
		
		public static bool CheckHasProcessRun()
		{
			// Matches on PubDef.PATH rather than the current process name; exactly one match is
			// taken to mean this instance is alone.
			Process[] ps = Process.GetProcessesByName(PubDef.PATH);
			if (ps.Length == 1)
			{
				return false;
			}

			// Returns true when any match started before this process. Example: with instances
			// started at t=1 and t=2, the t=2 one gets true and the t=1 one gets false.
			DateTime time = Process.GetCurrentProcess().StartTime;
			
			foreach (Process p in ps)
			{
				if (p.StartTime < time)
				{
					return true;
				}
			}
			return false;
			
		}
		
		public static Process GetHasRunProcess()
		{
			Process current = Process.GetCurrentProcess();
			String fileName = Process.GetCurrentProcess().ProcessName;
			DateTime startTime = Process.GetCurrentProcess().StartTime;
			var processes = Process.GetProcessesByName(fileName);
			Process pro = null;
            foreach (Process proc in processes)
            {
                if (proc.Id != current.Id)
                {
                    try
                    {
                        // Reading SessionId, HasExited or StartTime can throw for exited or
                        // inaccessible processes, and the catches turn that into a skip.
                        if (proc.SessionId == current.SessionId)
                        {
                            try
							{
								// A process that exited after enumeration is passed over, so it
								// neither is chosen nor clears an older live one chosen before it.
								if (proc.HasExited) { continue; }
                                // Each earlier-started instance replaces the previous pick, so
                                // with several the last one enumerated wins, not necessarily the
                                // oldest.
                                if (proc.StartTime < startTime)
                                {
                                    pro = proc;
                                }
							} catch (Exception e)
                            {
                                                  
                            }
                        }

                    } catch(Exception e)
                    {

                    }
                }
            }

			return pro;
        }

		/// <summary>
		/// Returns true if at least one earlier, same-session instance got the message and was
		/// still running afterwards.
		/// </summary>
		public static bool CheckAndSendMsg(string appName,int msgId = 10086,string msgData = "")
		{		//进程
			Process current = System.Diagnostics.Process.GetCurrentProcess();
			String fileName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
			DateTime startTime = System.Diagnostics.Process.GetCurrentProcess().StartTime;
			var processes = System.Diagnostics.Process.GetProcessesByName(fileName);
            int prcoCnt = 0;
			//遍历
            foreach (System.Diagnostics.Process proc in processes)
            {
                if (proc.Id != current.Id)
                {
                    try
                    {
                        if (proc.SessionId == current.SessionId)
                        {
                            try
                            {
                                if (proc.StartTime < startTime)
                                {
                                    prcoCnt++;
                                    SetTheFlag(proc,msgId,msgData,appName);
                                    // A process that exited around the send is taken back out of
                                    // the count.
                                    if (proc.HasExited) { prcoCnt--; }
                                }
                            } catch {}
                        }

                    } catch { }
                }
            }

            return prcoCnt > 0;
		}
	}
}
