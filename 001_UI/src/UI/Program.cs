/*
 * Starts the WinForms app with visual styles, forces en-US culture on the UI thread, and runs the
 * shared main form until it closes.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using UI.Properties;

namespace UI
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
			Application.Run(MainForm.getMainForm());
		}
	}
}
