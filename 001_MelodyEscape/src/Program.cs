/*
 * Sets up a log file that receives all console output, starts Steamworks, turns launch arguments
 * into CLIOptions and runs the game inside a crash handler. Main redirects the console first, so
 * the Steam status and termination lines also land in log.txt. If Steam asks for a restart or
 * fails to start, Main closes the log and returns before the game is created. RunGame and Main
 * share LogStreamWriter: the crash path closes it and sets it to null, which is why Main checks
 * for null before writing its last line. CreateExceptionString formats an exception chain with
 * environment details, and its output goes to both the crash dialog and crash_report.txt.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using Steamworks;
using Microsoft.Xna.Framework;

namespace MelodyEscape
{
	static class Program
	{
		/// <summary>
		/// Substring looked for in the innermost exception message; when it is found, the dialog
		/// appends XNAInstallMessage and leaves out the detailed report.
		/// </summary>
		public const string XNAInstallError = "Please verify that you have the XNA Framework installed";
		public const string XNAInstallMessage =  "Melody's Escape requires the \"Microsoft XNA Framework Redistributable 4.0\" to be installed on your computer. Please download and install it to run the game.";

		// Placeholder: set the Steam app id of the game here.
		private const uint SteamAppId = 0;

		public static bool UseAsyncLoading = true;

		/// <summary>
		/// Printed in every exception report, so this default text appears there until something
		/// assigns a real adapter name.
		/// </summary>
		public static string GPUAdapter = "[null]";
		public static string Platform = "[null]";
		public static string OptionalGPUAdapter = "[n/c]";

		/// <summary>
		/// Both are set by RedirectConsoleOutputTo; the crash handler closes the writer and nulls
		/// it, so later code must check for null before logging.
		/// </summary>
		public static FileStream LogFileStream;
		public static StreamWriter LogStreamWriter;

		public static bool SteamInitSuccess = false;

		public static void ShowMessageBox(string message, string title)
		{
			System.Windows.Forms.MessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Starts the recursion with an empty indent, so the outermost exception gets no "Inner"
		/// prefix.
		/// </summary>
		public static string CreateExceptionString(Exception e)
		{
			StringBuilder strBuilder = new StringBuilder();
			CreateExceptionString(strBuilder, e, String.Empty);
			return strBuilder.ToString();
		}

		/// <summary>
		/// Each level appends the version, OS, architecture and GPU header, then type, message,
		/// source and stack trace, and recurses on InnerException with two more spaces; one inner
		/// exception gives two blocks, the second beginning "  Inner Version: ...".
		/// </summary>
		private static void CreateExceptionString(StringBuilder sb, Exception e, string indent)
		{
			if(indent == null)
			{
				indent = String.Empty;
			}
			else if(indent.Length > 0)
			{
				sb.AppendFormat("{0}Inner ", indent);
			}

			string backendType = "XNA";
			sb.AppendFormat("Version: {0} ({1})", Assembly.GetEntryAssembly().GetName().Version.ToString(), backendType);
			sb.AppendFormat("\r\nOS: {0}", Environment.OSVersion.VersionString);
			// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, giving "x64" or "x32".
			sb.AppendFormat("\r\nArchitecture: x{0}", (IntPtr.Size == 8) ? 64 : 32);
			sb.AppendFormat("\r\nGPU: {0} ", GPUAdapter);

			sb.AppendFormat("\r\nException Found:\r\n{0}Type: {1}", indent, e.GetType().FullName);
			sb.AppendFormat("\r\n{0}Message: {1}\n", indent, e.Message);
			sb.AppendFormat("\r\n{0}Source: {1}", indent, e.Source);
			sb.AppendFormat("\r\n{0}Stacktrace: {1}", indent, e.StackTrace);

			if(e.InnerException != null)
			{
				sb.Append("\r\n");
				CreateExceptionString(sb, e.InnerException, indent + "  ");
			}
		}

		/// <summary>
		/// FileMode.Create truncates any existing file, so each launch starts a new log; console
		/// writes reach disk when the writer flushes or is closed.
		/// </summary>
		private static void RedirectConsoleOutputTo(string fileName)
		{
			LogFileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create);
			LogStreamWriter = new System.IO.StreamWriter(LogFileStream);
			Console.SetOut(LogStreamWriter);
		}

		static void Main(String[] args)
		{
			// Always true here, so RunGame takes its catching branch; the other branch lets
			// exceptions from the game propagate.
			bool catchExceptions = true;
			// Done before anything else so the Steam status lines below are logged too.
			RedirectConsoleOutputTo("log.txt");

			// Allow users to customize
			var cliOptions = ParseArgs(args);

			// We're launching the game ...
			Console.WriteLine("Starting Melody's Escape");

			// =====================================================
			// STEAMWORKS
			// =====================================================
			SteamInitSuccess = SteamAPI.Init();
			Console.WriteLine("Steam API Init: [{0}]", SteamInitSuccess);

			// When Steam says the app must be relaunched through the client, this process closes
			// the log and exits without creating the game.
			if(SteamAPI.RestartAppIfNecessary((AppId_t)SteamAppId))
			{
				Console.WriteLine("*** Steam requires App restart");
				LogStreamWriter.Close();
				return;
			}

			// Without Steam the game does not start: a warning dialog is shown, the log is closed
			// and Main returns.
			if(!SteamInitSuccess)
			{
				ShowMessageBox("SteamWorks could not be initialized and is required for the game to run.\nIs your Steam client launched and updated to the latest version? (If Steam is running please reboot your computer)", "SteamWorks Init Error");
				LogStreamWriter.Close();
				return;
			}

			// ============================================================
			// END STEAMWORKS
			// ============================================================

			RunGame(catchExceptions, cliOptions);

			// Must once again check LogWriter...
			if(LogStreamWriter != null)
			{
				// Only reached while the writer is still open; after a crash handled in RunGame it
				// is already null and this block is skipped.
				Console.WriteLine("Game.Run() terminated");
				LogStreamWriter.Close();
			}
		}

		/// <summary>
		/// Each argument is split on '='. -width, -height and -window_mode take an integer value,
		/// e.g. "-width=1920" sets ResolutionWidth to 1920, while the other options are flags set
		/// by name alone. Unrecognised arguments are ignored.
		/// </summary>
		private static CLIOptions ParseArgs(string[] args)
		{
			var options = new CLIOptions();

			try
			{
				foreach(string arg in args)
				{
					// A value option without "=value" leaves splitArg with one element, so
					// splitArg[1] throws; a non-numeric value makes Int32.Parse throw.
					string[] splitArg = arg.Trim().Split('=');

					if(splitArg[0].Equals("-width"))
					{
						options.ResolutionWidth = Int32.Parse(splitArg[1], CultureInfo.InvariantCulture);
					}
					else if(splitArg[0].Equals("-height"))
					{
						options.ResolutionHeight = Int32.Parse(splitArg[1], CultureInfo.InvariantCulture);
					}
					else if(splitArg[0].Equals("-window_mode"))
					{
						options.WindowMode = Int32.Parse(splitArg[1], CultureInfo.InvariantCulture);
					}
					else if(splitArg[0].Equals("-fixed_timestep"))
					{
						options.UseFixedTimeStep = true;
					}
					else if(splitArg[0].Equals("-software_audio_sampling"))
					{
						options.UseSoftwareAudioSampling = true;
					}
					else if(splitArg[0].Equals("-audio_multithread_update"))
					{
						options.UseAudioMultiThreadUpdate = true;
					}
					else if(splitArg[0].Equals("-audio_update_after_game"))
					{
						options.UseAudioUpdateAfterGame = true;
					}
					else if(splitArg[0].Equals("-debug_function_keys"))
					{
						options.EnableDebugFunctionKeys = true;
					}
				}
			}
			catch
			{
				// A failed argument stops the loop: options set by earlier arguments are kept and
				// later arguments are skipped.
				return options;
			}

			return options;
		}

		/// <summary>
		/// Any exception from building or running MGame is caught, shown in a dialog and written to
		/// crash_report.txt, and then the log writer is closed and nulled.
		/// </summary>
		private static void RunGame(bool catchExceptions, CLIOptions cliOptions)
		{
			if(catchExceptions)
			{
				try
				{
					var game = new MGame(cliOptions);
					game.Run();
				}
				catch(Exception ex)
				{
					string rootErrorMessage = ex.Message;

					// Walks down to the innermost exception, whose message becomes the dialog
					// headline, e.g. a wrapper around a missing-XNA error shows that cause.
					for(Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
					{
						rootErrorMessage = innerException.Message;
					}

					bool showAdapter = true;

					if(rootErrorMessage != null && rootErrorMessage.Contains(XNAInstallError))
					{
						rootErrorMessage += "\n\n" + XNAInstallMessage;
						showAdapter = false;
					}

					string exceptionString = CreateExceptionString(ex);
					// The detailed report appears in the dialog only when the root error is not
					// the XNA install error, but crash_report.txt always receives it.
					ShowMessageBox("[ " +
						rootErrorMessage + " ]\n\n" +
						"Uh oh! The game has crashed. If the problem persists, please e-mail this report to support@gamestudio.example\n" +
						"(You can press CTRL+C on this window to copy the text to the clipboard)" +
						(showAdapter ? ("\"\n\n" + exceptionString) : ""), "Crash Report");

					// A failure here is swallowed so it cannot escape the handler; if writing the
					// report throws, the log is left open.
					try
					{
						System.IO.File.WriteAllText("crash_report.txt", exceptionString);

						if(LogStreamWriter != null)
						{
							Console.WriteLine("Game.Run() terminated (Exception)");
							LogStreamWriter.Close();
							LogStreamWriter = null;
						}
					}
					catch
					{
						// something is really really wrong
					}
				}
			}
			else
			{
				var game = new MGame(cliOptions);
				game.Run();
			}
		}

	}
}
