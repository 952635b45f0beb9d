/*
 * Starts the Windows Forms uploader. Every unhandled exception is routed to ShowException, which
 * logs it locally and remotely and shows its message. Main then sets the name and version used by
 * the helpers, runs the license check and opens the main form.
 */
using System;
using System.Windows.Forms;
using CoreLibrary;

namespace PictureUpload
{
	static class Program
	{
		public const string ProgramName = "We-Uploader";
		public const int Version = 137;
		public static bool IsTrial = false;

		public static void ShowException(Exception ex)
		{
			VisualLogger.LogException(ex, "", false);
			RemoteLog.LogException(ex, true);
			MessageBox.Show(
				ex.Message,
				"Error",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error);
		}

		private static void AllUnhandledExceptions(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = (Exception)e.ExceptionObject;
			Program.ShowException(ex);
		}

		

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// The handler is attached before any setup, so failures during the license check or in
			// the form also reach ShowException.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(AllUnhandledExceptions);

			try
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Pathes.SetAppName(ProgramName);
				Logger.AppName = ProgramName;
				RemoteLog.AppVersion = Version;

				// IsTrial is set by the license module before MainForm is created.
				LicenseStarter.StartLicenseModule(out IsTrial);
				Application.Run(new MainForm());
			}
			catch (Exception e)
			{
				Program.ShowException(e);
			}
		}
	}
}
