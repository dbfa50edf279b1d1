using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
using System.Management;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;

using Velneto.LorsaTix.SetupWizard.Resources;


namespace Velneto.LorsaTix.SetupWizard
{
	static class Program
	{
		private enum Action
		{
			None,
			Normal,
			Usage,
			HardwareInstall,
			HardwareUninstall,
			HardwareNeeded
		}

		public static readonly string _xmlFilename = "setupwizard";
		public static MainForm _mainForm = null;
		public static bool _isVrs = false;
		private static Action _action = Action.Normal;
		public static string _pathProgramGroup = "";
		public static string _pathSource = "";
		public static string _pathProgramFiles = "";
		public static string _pathOverrideZip = "";
		public static bool _deleteFiles = false;
		public static bool _skipStartCfgMgr = false;
		public static List<string> _cmdLineDrvletName = new List<string>();
		public static List<string> _cmdLineDrvletArgs = new List<string>();

		/// <summary>
		/// the main entry point for the application (C# boilerplate).
		/// </summary>
		/// <param name="args">arguments from the command-line</param>
		[STAThread]
		static int Main( string[] args )
		{
			// 0 = normal end, 88 = setup still needed
			int returnCode = 0;

			try
			{
				// Logging is started first so that the argument dump and any parse errors are
				// recorded.
				Velneto.LorsaTix.OS.OsCfg.OsServicesStart( "<arguments>\n\t<uniquename>setupwizard</uniquename>\n\t<entity>application</entity>\n\t<loglevel>1</loglevel>\n</arguments>" );

				// first things first
				WizardData.Init( Resources.Strings.ResourceManager );

				// Parsing writes WizardData fields, so it runs after WizardData.Init.
				ProcessCommandLine(args);
				switch ( _action )
				{
				case Action.Usage:
					Velneto.LorsaTix.OS.Logging.OsLog.WriteDebugMessageAlways(
						"\n"+
						"\nUsage: set_up_wizard [action [action parameters]]" +
						"\n" +
						"\n    NOTES: - unless otherwise noted, run the exe from its installed location" +
						"\n           - install options will delete any unnecessary files" +
						"\n" +
						"\n   actions (can only have one of these):" +
						"\n   --------" +

						"\n   -hi    install for Hardware steps only" +
						"\n            -pg will create a program group entry" +
						"\n            -pf and -src are optional, but must be supplied together. include" +
						"\n               them if exe is not being run from installed location and you" +
						"\n               want this exe to do the copying for you" +
						"\n   -hu    uninstall for Hardware steps only" +
						"\n            -pg will remove the program group entry" +
						"\n            -del is optional" +
						"\n   -hn    is hardware only (aka 'Setup and Connect Scanner') needed? (return code is 88, if needed)" +
						"\n   -s     run silently (just install: no prompts, no ads, no test scan, etc.)" +
						"\n   -srv   force installing on a Server OS (skips hardware connections and test scan)" +
						"\n   -nosrv force NOT installing on a Server OS (does normal install)" +
						"\n" +
						"\n   action parameters, requiring a path:" +
						"\n   ------------------------------------" +
						"\n   NOTE: each of these must be followed by a path surrounded by double-quotes" +
						"\n         for example: -pg \"Velneto\\LorsaTix\\i1234\"" +
						"\n" +
						"\n   -pg    path to use within Programs group (Velneto\\LorsaTix\\i1234)" +
						"\n   -pf    path to use within Program Files (Velneto\\LorsaTix\\kds_i1234)" +
						"\n   -src   path to copy files from (D:\\)" +
						"\n" +
						"\n   action parameters:" +
						"\n   ------------------" +
						"\n   -del   will remove as many files as possible. obviously the exe itself" +
						"\n            will still be left because it is in use" +
						"\n" +
						"\n   examples:" +
						"\n   ---------" +
						"\n   set_up_wizard -hi -pg \"Velneto\\LorsaTix\\i1234\"" +
						"\n   set_up_wizard -hu -pg \"Velneto\\LorsaTix\\i1234\" -del" +
						"\n", 0);

					// Return codes: 0 on success, -4 for usage, -2 for a failed hardware install
					// or uninstall, 88 when hardware setup is still needed. Normal mode returns
					// the wizard's own error code.
					returnCode = -4;
					break;
				case Action.Normal:
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run( _mainForm = new MainForm(true) );
					returnCode = (int)WizardData.ErrorCode;
					break;
				case Action.HardwareInstall:
				case Action.HardwareUninstall:
					// The same call handles both directions. True means install and false means
					// uninstall.
					if ( !Installer.HardwareInstall( _action == Action.HardwareInstall ) )
					{
						returnCode = -2;
					}
					break;
				case Action.HardwareNeeded:
					// The form is created only to ask whether setup is needed. It is never shown,
					// and it is disposed here.
					using ( _mainForm = new MainForm( false ) )
					{
						if ( _mainForm.SetupNeededForSection( MainForm.InstallSection.Hardware ) )
						{
							returnCode = (int)WizardData.WizardError.Codes.HardwareNeeded;
						}
					}
					break;
				case Action.None:
					break;
				default:
					throw new NotSupportedException( "missing action" );
				}


			}
			catch ( Exception ex )
			{
				if ( ex.Message != null )
				{
					OsLog.WriteMessage( ex.Message, 0 );
				}
				if ( ex.StackTrace != null )
				{
					OsLog.WriteMessage( "Stack Trace: \r\n" + ex.StackTrace, 0 );
				}
				if ( ex.InnerException != null )
				{
					if ( ex.InnerException.Message != null )
					{
						OsLog.WriteMessage( "Inner exception: \r\n" + ex.InnerException.Message, 0 );
					}

					if ( ex.InnerException.StackTrace != null )
					{
						OsLog.WriteMessage( "Inner stack trace: \r\n" + ex.InnerException.StackTrace, 0 );
					}
				}

				// no need to display the MessageBox like before
				// because all exceptions have been internalized to the code and
				// it's own error handling where possible
				OsLog.WriteMessage( "Exiting because of exception", 0 );
				// Stops OS services on the error path too, before rethrowing, so the process still
				// exits with the exception.
				Velneto.LorsaTix.OS.OsCfg.OsServicesStop();
				throw;
			}

			OsLog.WriteDebugMessageAlways( "return code: " + returnCode.ToString(), 0 );
			Velneto.LorsaTix.OS.OsCfg.OsServicesStop();

			return returnCode;
		}

		/// <summary>
		/// when this function is complete, the fields are set as follows:
		///   action -- could both because an action was specified or because the command line was invalid so Usage is needed
		///   WizardData.Silent -- whether to skip all dialogs (intended for admin use)
		///   WizardData.HideScreen -- whether to hide the Setup Wizard UI
		///   _deleteFiles -- whether to remove files that are not strictly needed (install) or not needed at all (uninstall)
		///   _pathProgramGroup -- path where a shortcut should be installed or removed = "[Programs]foo"
		/// </summary>
		/// <param name="args">comamnd-line arguments</param>
		static void ProcessCommandLine(string[] args)
		{
			// copy them to a string so we can use nice string functions
			string commandLine = "";
			// Joins the arguments with spaces only for the log line. Parsing below uses the
			// original array.
			for(int i = 0; i < args.Length; i++)
			{
				if ( i != 0 )
					commandLine += " ";
				commandLine += args[i];
			}
			OsLog.WriteDebugMessageAlways( "arguments: " + commandLine, 0 );

		    string arg;
			int drvletIndex = -1;

		    for(int i = 0; i < args.Length; i++)
		    {
		        arg = args[i].Trim();
		        string argU = arg.ToUpperInvariant();

				if ( argU.StartsWith( "-DRVLET" )
					 || argU.StartsWith( "-CFGMGR" ) )
				{
					// Closes the open entry so that later arguments are parsed as wizard options
					// again.
					if ( argU == "-DRVLETEND" )
					{
						drvletIndex = -1;
					}
					else if ( argU.EndsWith( "64" ) )
					{
						// The "64" form consumes the next argument as its payload. If no argument
						// follows, nothing is added. It does not open or close collection, so an
						// earlier open entry keeps collecting.
						i++;
						if ( i < args.Length )
						{
							// Strips the leading dash and the trailing "64", so "-DrvletAbc64"
							// gives the name "DrvletAbc". The next argument is taken as Base64 and
							// decoded into this entry's arguments.
							_cmdLineDrvletName.Add( arg.Substring( 1, arg.Length - 3 ) );
							_cmdLineDrvletArgs.Add( Velneto.LorsaTix.OS.OsConvert.StringFromBase64( args[i], "" ) );
						}
					}
					else
					{
						// The plain form opens an entry. Every following argument is appended to
						// it, space separated, until "-DRVLETEND". Those arguments are never
						// parsed as wizard options.
						_cmdLineDrvletName.Add( arg.Substring( 1 ) );
						_cmdLineDrvletArgs.Add( "" );
						drvletIndex = _cmdLineDrvletArgs.Count - 1;
					}
					continue;
				}

				// While an entry is open, every argument belongs to it, including ones like "-S"
				// or "-HI".
				if ( drvletIndex != -1 )
				{
					if ( _cmdLineDrvletArgs[drvletIndex] != "" )
						_cmdLineDrvletArgs[drvletIndex] += " ";
					_cmdLineDrvletArgs[drvletIndex] += arg;
					continue;
				}

		        switch ( argU )
				{
				// hardware actions

				case "-HI":
					// install
					// -pf
					// -src
					SetAction( Action.HardwareInstall );
					break;
				case "-HU":
					// uninstall
					// -pf
					// -del
					SetAction( Action.HardwareUninstall );
					break;
				case "-HN":
					// isSetupNeeded
					SetAction( Action.HardwareNeeded );
					break;

				// normal actions

				case "-S": case "/S":
					// silent run
					WizardData.Silent = true;
					WizardData.HideScreen = true;
					break;
				case "-OVR":
					// A path option at the very end, with no value after it, is silently ignored
					// and the field keeps its previous value.
					if ( (i + 1) < args.Length )
					{
						_pathOverrideZip = args[++i];
					}
					break;
				case "-NOSTARTCFGMGR":
					_skipStartCfgMgr = true;
					break;

				// options

				case "-VRS":
					// is VRS
					_isVrs = true;
					break;
				case "-PG":
					if ( (i + 1) < args.Length )
					{
						_pathProgramGroup = args[++i];
					}
					break;
				case "-PF":
					if ( (i + 1) < args.Length )
					{
						_pathProgramFiles = args[++i];
					}
					break;
				case "-SRC":
					if ( (i + 1) < args.Length )
					{
						_pathSource = args[++i];
					}
					break;
				case "-SRV":
					// force a server install, only for the normal action
					if ( _action == Action.Normal )
					{
						WizardData.ForceServerInstall = true;
						WizardData.ForceNoServerInstall = false;
					}
					break;
				case "-NOSRV":
					// force NOT a server install, only for the normal action
					if ( _action == Action.Normal )
					{
						WizardData.ForceNoServerInstall = true;
						WizardData.ForceServerInstall = false;
					}
					break;
				case "-DEL":
					// delete files that are not needed upon completion of command
					_deleteFiles = true;
					break;

				// Parsing continues after an unknown option. Main then prints usage and returns
				// -4, whatever else was given.
				default:
					OsLog.WriteMessage( "unexpected command-line option: " + args[i], 0 );
					_action = Action.Usage;
					WizardData.ErrorCode = WizardData.WizardError.Codes.Unsupported;
					break;
				}
			}
		}

		private static bool SetAction(Action action)
		{
			// Any hardware or other non-normal action clears the server overrides. So "-srv" given
			// before "-hi" has no effect.
			if ( action != Action.Normal )
			{
				WizardData.ForceServerInstall = false;
				WizardData.ForceNoServerInstall = false;
			}

			// _action starts as Normal, so only the first action is accepted. A second action, or
			// an action after an unknown option has already set Usage, turns the run into Usage.
			if ( _action != Action.Normal )
			{
				OsLog.WriteMessage( "cannot do two actions: " + _action.ToString() + " " + action.ToString(), 0 );
				_action = Action.Usage;
				WizardData.ErrorCode = WizardData.WizardError.Codes.Unsupported;
				return false;
			}

			_action = action;
			return true;
		}

		/// <summary>
		/// converts a string to an int
		/// </summary>
		/// <param name="arg">the string version of the number</param>
		/// <param name="defaultValue">the value to return if the string version cannot be converted to an int</param>
		/// <returns>the integer version fo the string (or defaultValue if error)</returns>
		private static int GetNumber( string arg, int defaultValue )
		{
			// Only format and overflow errors are caught. Either one switches the run to Usage and
			// returns defaultValue.
			try
			{
				return System.Convert.ToInt32( arg, CultureInfo.InvariantCulture );
			}
			catch ( System.FormatException ex )
			{
				OsLog.WriteMessage( "Exception: " + ex.Message, 0 );
				_action = Action.Usage;
				WizardData.ErrorCode = WizardData.WizardError.Codes.Unexpected;
			}
			catch ( System.OverflowException ex )
			{
				OsLog.WriteMessage( "Exception: " + ex.Message, 0 );
				_action = Action.Usage;
				WizardData.ErrorCode = WizardData.WizardError.Codes.Unexpected;
			}

			return defaultValue;
		}
	}
}
