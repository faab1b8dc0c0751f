// A plain stand-in for the imaging programs that the library starts (the gallery, the sharing
// and configuration programs, the print program and the panorama stitcher). Run under any name,
// it appends one line with its file name and arguments to standin.log in the temp folder and
// exits 0. "StandIn.exe --install DIR" lays out its copies under DIR and registers them as the
// product's installer would.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace StandIn
{
	public class Program
	{
		public const string StitcherName = "stitcher.exe";

		public static int Main(string[] args)
		{
			if (args.Length == 2 && args[0] == "--install")
			{
				Install(args[1]);
				return 0;
			}
			string self = Path.GetFileName(Assembly.GetEntryAssembly().Location);
			File.AppendAllText(Path.GetTempPath() + "standin.log", self + " " + string.Join(" ", args) + Environment.NewLine);
			return 0;
		}

		/// <summary>
		/// Copies this program to DIR/Digital Imaging/bin under the names that the library starts,
		/// and writes the registry values that the library reads.
		/// </summary>
		public static void Install(string dir)
		{
			dir = Path.GetFullPath(dir);
			string bin = Path.Combine(Path.Combine(dir, "Digital Imaging"), "bin");
			Directory.CreateDirectory(bin);
			string self = typeof(Program).Assembly.Location;
			string[] names = new string[] { "hpqvpswp.exe", "hpqisiex.exe", "hpqiscfg.exe", "hpqqpawp.exe", StitcherName };
			foreach (string name in names)
			{
				File.Copy(self, Path.Combine(bin, name), true);
			}

			const string baseKey = "SOFTWARE\\MellaDor\\DigitalImaging";
			SetValue(baseKey, "InstallFolder", dir + Path.DirectorySeparatorChar);
			SetValue(baseKey + "\\HP Photo & Imaging Gallery", "ProgramPath", Path.Combine(bin, "hpqqpawp.exe"));
			SetValue(baseKey + "\\Panorama Stitching\\XML_Import", "XmlVersion", "1.0");
			SetValue(baseKey + "\\Panorama Stitching\\XML_Import", "AppFolder", bin + "\\");
			SetValue(baseKey + "\\Panorama Stitching\\XML_Import", "AppName", StitcherName);
			SetValue(baseKey + "\\InstantShare", "Services", "30");
		}

		private static void SetValue(string keyName, string name, string value)
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName);
			key.SetValue(name, value);
			key.Close();
		}
	}
}
