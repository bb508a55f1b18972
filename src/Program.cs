/*
 * Installs a last-chance error dialog, runs the updater to completion before anything else, and
 * calls the run-on-startup check. It then runs the overlay game until it exits and disposes it.
 */
using System;
using AutoUpdaterDotNET;
using static DesktopMeadow.PlatformSpecifics.XPF;

namespace DesktopMeadow {
	public static class Program {
		[STAThread]
		static void Main() {
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CrashHandler);

			AutoUpdater.Synchronous = true;
			AutoUpdater.Start(System.Configuration.ConfigurationManager.AppSettings["UpdateFeedUrl"]);

			RunOnStartup.Startup.CheckRunOnStartup();

			using (var game = new Game1()) {
				game.Run();
			}
		}

		private static void CrashHandler(object sender, UnhandledExceptionEventArgs args) {
			Exception e = (Exception)args.ExceptionObject;

			Alert.ShowTerminalError("BUG HIT! Report to Robin!", "Exception caught : \n" + e.Message + "\n\nRuntime terminating: " + args.IsTerminating);
		}
	}
}
