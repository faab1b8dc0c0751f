using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using HP.Utilities;

namespace VeltaTro
{
	public class AppLauncher
	{
		private static Process process;

		/// <summary>
		/// Empty appPath means look the program up under the install folder from the registry; any
		/// other value is used as the full executable path.
		/// </summary>
		public static bool LaunchApplication(string applicationName, string appPath, string arguments)
		{
			string argUnload0 = appPath;

			if ("" == argUnload0)
			{
				string zRegKey0 = "SOFTWARE\\MellaDor\\DigitalImaging";
				RegistryKey RegFolder0 = Registry.LocalMachine.OpenSubKey(zRegKey0);
				if (RegFolder0 == null)
				{
					throw new Exception("No key found = " + zRegKey0);
				}
				string zFolder0 = (string) RegFolder0.GetValue("InstallFolder");
				RegFolder0.Close();
				if (zFolder0 == null)
				{
					throw new Exception("No ProgamPath = " + zRegKey0 + "\\ProgramDir");
				}
				// The registry folder is concatenated directly, so it must end with a path
				// separator for this path to resolve.
				argUnload0 = zFolder0 + "Digital Imaging\\bin\\" + applicationName
					+ ".exe";
				string zUnloadPath = "";
				if (!File.Exists(argUnload0))
				{
					// try the unload path
					zUnloadPath = zFolder0 + "Digital Imaging\\unload\\" + applicationName + ".exe";
				}
				// If the bin copy exists, zUnloadPath stays empty, File.Exists returns false for
				// it, and the bin path is kept.
				if (File.Exists(zUnloadPath))
				{
					argUnload0 = zUnloadPath;
				}
			}

			if (!File.Exists(argUnload0))
			{
				MessageBox.Show(string.Format(Res.StrAppErr, argUnload0), Res.StrErrTitle);
				return false;
			}

			// The process is kept in a static field so RunApplication can wait on it; two
			// overlapping launches would share it.
			process = Process.Start(argUnload0, arguments);

			// Wait 2 minutes for Launching.
			if (Type.GetType("Mono.Runtime") == null && !process.WaitForInputIdle(120000))
			{
				process.Kill();
				throw new Exception("Did not start program " + argUnload0);
			}
			return true;
		}

		/// <summary>
		/// Returns 1 when the executable is missing, otherwise the child's exit code after it ends.
		/// </summary>
		public static int RunApplication(string applicationName, string appPath, string arguments)
		{
			if (LaunchApplication(applicationName, appPath, arguments))
			{
				process.WaitForExit();
				int exitCode = process.ExitCode;
				return exitCode;
			}
			else
				return 1;
		}
	}
}
