/*
 * Finds an executable and starts it as a child process. LaunchApplication uses appPath when given;
 * otherwise it builds a path from the InstallFolder value under HKLM, preferring the bin copy and
 * falling back to the unload copy. A missing file shows a message box and returns false.
 * RunApplication launches, then waits for the child and returns its exit code, reading the static
 * process field that the launch just set.
 */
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

		public static bool LaunchApplication(string applicationName, string appPath, string arguments)
		{
			string programPath = appPath;

			if ("" == programPath)
			{
				string baseKey = "SOFTWARE\\MellaDor\\DigitalImaging";
				RegistryKey key = Registry.LocalMachine.OpenSubKey(baseKey);
				if (key == null)
				{
					throw new Exception("No key found = " + baseKey);
				}
				string installFolder = (string) key.GetValue("InstallFolder");
				key.Close();
				if (installFolder == null)
				{
					throw new Exception("No ProgamPath = " + baseKey + "\\ProgramDir");
				}
				// The folder and relative path are joined by plain concatenation, so the stored
				// InstallFolder must end with a backslash.
				programPath = installFolder + "Digital Imaging\\bin\\" + applicationName
					+ ".exe";
				string unloadPath = "";
				if (!File.Exists(programPath))
				{
					// try the unload path
					unloadPath = installFolder + "Digital Imaging\\unload\\" + applicationName + ".exe";
				}
				// If the bin copy exists, unloadPath stays empty, File.Exists returns false for
				// it, and the bin path is kept.
				if (File.Exists(unloadPath))
				{
					programPath = unloadPath;
				}
			}

			if (!File.Exists(programPath))
			{
				MessageBox.Show(string.Format(Res.StrAppErr, programPath), Res.StrErrTitle);
				return false;
			}

			// On Mono the input-idle wait is skipped; elsewhere a child that is not idle within
			// 120000 ms (two minutes) is killed and an exception is thrown.
			process = Process.Start(programPath, arguments);

			// Wait 2 minutes for Launching.
			if (Type.GetType("Mono.Runtime") == null && !process.WaitForInputIdle(120000))
			{
				process.Kill();
				throw new Exception("Did not start program " + programPath);
			}
			return true;
		}

		public static int RunApplication(string applicationName, string appPath, string arguments)
		{
			if (LaunchApplication(applicationName, appPath, arguments))
			{
				// A missing program also returns 1, the same value as a child that exits with code
				// 1.
				process.WaitForExit();
				return process.ExitCode;
			}
			else
				return 1;
		}
	}
}
