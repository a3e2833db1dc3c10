/*
 * Describes a window by its handle, title and owning application, built either from a JSON
 * dictionary or from a live window handle. The dictionary form recurses into "Children" to fill
 * Windows. The handle form asks user32 for the owning process and takes AppName from that
 * process's product name, falling back to the window title.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;
using SlingshotWPF.Code.Utilities;

namespace SlingshotWPF.Code {
	public class RCApplication {
		[DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
		private static extern uint GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

		[DllImport("user32.dll", EntryPoint = "GetClassName")]
		private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll", EntryPoint = "GetWindowModuleFileNameA")]
		private static extern int GetWindowModuleFileNameA(IntPtr hWnd, StringBuilder lpszFileName, int cchFileNameMax);

		public int Hwnd { get; set; }
		public String WindowName { get; set; }
		public String ProcessName { get; set; }
		public String AppName { get; set; }
		public List<RCApplication> Windows { get; set; }
		public BitmapImage Bitmap { get; set; }

		public RCApplication(dynamic dict) {
			Hwnd = (int)dict["HWND_int"];
			WindowName = (String)dict["WindowName"];
			AppName = (String)dict["AppName"];
			Windows = new List<RCApplication>();
			Win32.GetIconForHWND(Hwnd);

			JArray children = (JArray)dict["Children"];
			// Children are read only when there are at least two, so a single child leaves Windows
			// empty.
			if (children != null && children.Count > 1) {
				foreach (JToken child in children) {
					Windows.Add(new RCApplication(child));
				}
			}
		}

		public RCApplication(int hwnd, String windowName) {
			Hwnd = hwnd;
			WindowName = windowName;
			AppName = null;
			Windows = new List<RCApplication>();

			int processID = 1;
			// The out parameter replaces the initial 1 with the ID of the process that owns the
			// window.
			GetWindowThreadProcessId(hwnd, out processID);
			Process process = Process.GetProcessById(processID);
			String processName = process.ProcessName;
			String appName = windowName;
			ProcessName = processName;

			// Any failure while reading the process's first module, such as denied access, keeps
			// the window title as AppName.
			try {
				Process firstProcess = Process.GetProcessesByName(process.ProcessName).FirstOrDefault();
				appName = firstProcess.Modules[0].FileVersionInfo.ProductName;
			} catch (Exception) {
			}

			// Known shell processes override the product name, e.g. "explorer" becomes "File
			// Explorer".
			if (processName.Equals("explorer")) {
				appName = "File Explorer";
			} else if (processName.Equals("iexplore")) {
				appName = "Internet Explorer";
			}
			AppName = appName;
		}
	}
}
