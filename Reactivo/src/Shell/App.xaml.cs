using Reactivo;
using ValneVio.GUIUtils;
using ValneVio.SystemUtils;
using ValneVio.SystemUtils.Exceptions;
using ValneVio.SystemUtils.OS;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;


namespace Shell
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public sealed partial class MainApplication : Application
	{
		#region Data members & Properties

		/// <summary>
		/// Created once per process so the handler is in place before the constructor hooks it to
		/// the GUI thread.
		/// </summary>
		private static UnhandledExceptionHandler exHandler = new UnhandledExceptionHandler();
		//Mutex to prevent more than one instance of the same program to run at any given time
		/// <summary>
		/// Local mutex to prevent 2 apps from running at the same time
		/// </summary>
		static Mutex appMutex = null;
		#endregion

		/// <summary>
		/// App class constructor
		/// </summary>
		public MainApplication()
		{
			// Runs first because the log path and the exception handler setup below depend on the
			// environment it prepares.
			AppEnvironment.Initialize();
			// Exceptions on this thread are routed to Reactivo.ExceptionHandler.ProcessException.
			exHandler.Init(System.Threading.Thread.CurrentThread, Reactivo.ExceptionHandler.ProcessException);
			// The handler is also driven from the GUI thread's idle event, so its work happens on
			// that thread.
			System.Windows.Interop.ComponentDispatcher.ThreadIdle += exHandler.OnIdleFromGuiThread;
			VelveZo.SystemUtils.InheritedFinder.ApplicationAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			Environment.SetEnvironmentVariable("FTD2XX_QUIET_INSTALL", "TRUE");

			EZLogger.CreateLogger(AppEnvironment.GetLogFilePath(), false, 65535u);
			EZLogger.Info("RunningProgram");

			bool CreatedNew;
			// We create a named Mutex which should be unique on the machine
			appMutex = new Mutex(true, "Reactivo0x1337RunningMutex", out CreatedNew);
			// The named mutex is machine-wide, so a second instance finds it already created and
			// gets CreatedNew false.
			if (!CreatedNew)
			{
				EZLogger.Info("Running from another location, just quitting");

				MessageBoxUtils.ShowErrorInfo(
					"Please close any running instance of the app before running a new one",
					"Error, multiple instances starting");

				// Shutdown is only requested here; the constructor still runs to its end
				// afterwards. Without the mutex this instance did not start, so OnExit saves nothing.
				appMutex = null;
				Application.Current.Shutdown();
			}

			//Write into logger assembly title and type
			var attribs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false).ToArray();
			// Only logs when the assembly carries a title attribute.
			if (attribs.Length > 0 && attribs[0] is AssemblyTitleAttribute)
			{
				var titleAttribute = (AssemblyTitleAttribute)attribs[0];
				EZLogger.Info("Title:" + titleAttribute.Title + " Type:" + titleAttribute.TypeId);
			}
		}

		private void OnStartup(object sender, StartupEventArgs e)
		{
			// Passing the DisconnectDevice argument switches the app into test mode through
			// AppEnvironment.SetFlag.
			AppEnvironment.ApplyArguments(e.Args);
		}

		public static bool IsInDesignMode()
		{
			return DesignerProperties.GetIsInDesignMode(new System.Windows.DependencyObject());
		}

		public static UnhandledExceptionHandler GetExceptionHandler()
		{
			return exHandler;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// Forced IPs are loaded after base startup so they exist before any device lookup.
			new LoadForcedIpsCommand().Execute(null);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// Runs before base.OnExit, while application state is still available.
			if (appMutex != null)
				new LoadLastWorkspaceCommand().Execute();
			base.OnExit(e);
		}
	}
}
