using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeltaTro.Tests
{
	/// <summary>
	/// The stand-in programs installed once into a temp folder, the map that the tests give
	/// the library, and a helper that dismisses the error boxes that a test reaches.
	/// </summary>
	public class Installed
	{
		public static readonly string Dir = Path.Combine(Path.GetTempPath(), "veltatro-tests");
		public static readonly string Bin = Path.Combine(Path.Combine(Dir, "Digital Imaging"), "bin");
		public static readonly string Photos = Path.Combine(Dir, "photos");
		public static readonly string Map;

		private static bool dismissing;
		private static Thread dismisser;

		static Installed()
		{
			StandIn.Program.Install(Dir);
			Directory.CreateDirectory(Photos);
			Map = "<fileInfo>";
			for (int i = 1; i <= 4; i++)
			{
				string photo = Path.Combine(Photos, "IMG_" + i + ".JPG");
				File.WriteAllText(photo, "");
				Map += "<file><camerapath>/mnt/DCIM/100/IMG_" + i + ".JPG</camerapath><pcpath>" + photo
					+ "</pcpath><status>" + (i == 4 ? "found" : "new") + "</status></file>";
			}
			Map += "</fileInfo>";
		}

		public const string BaseKey = "SOFTWARE\\MellaDor\\DigitalImaging";

		public static void SetValue(RegistryKey hive, string keyName, string name, object value)
		{
			RegistryKey key = hive.CreateSubKey(keyName);
			key.SetValue(name, value);
			key.Close();
		}

		/// <summary>
		/// Deletes a key for a test; Reinstall brings back the stand-ins' own keys.
		/// </summary>
		public static void DeleteKey(RegistryKey hive, string keyName)
		{
			hive.DeleteSubKeyTree(keyName, false);
		}

		public static void Reinstall()
		{
			StandIn.Program.Install(Dir);
		}

		/// <summary>
		/// Loads a job file that the library wrote into the temp folder.
		/// </summary>
		public static XmlDocument Job(string name)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.GetTempPath() + name);
			return doc;
		}

		/// <summary>
		/// Writes an executable script under the install folder's bin that exits with the code.
		/// </summary>
		public static string Script(string name, int exitCode)
		{
			string path = Path.Combine(Bin, name + ".exe");
			File.WriteAllText(path, "#!/bin/sh\necho \"$0 $@\" >> " + StandInLog + "\nexit " + exitCode + "\n");
			Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
			return path;
		}

		public static string StandInLog
		{
			get { return Path.GetTempPath() + "standin.log"; }
		}

		/// <summary>
		/// Empties the stand-ins' log, so that a test reads only the programs that it started.
		/// </summary>
		public static void ClearLog()
		{
			File.WriteAllText(StandInLog, "");
		}

		public static string ReadLog()
		{
			return File.ReadAllText(StandInLog);
		}

		/// <summary>
		/// The log once it holds the text, or after ten seconds, for a program that the library
		/// started without waiting for it.
		/// </summary>
		public static string WaitForLog(string text)
		{
			for (int i = 0; i < 100 && ReadLog().IndexOf(text) < 0; i++)
			{
				Thread.Sleep(100);
			}
			return ReadLog();
		}

		/// <summary>
		/// Presses Return every half second until StopDismissing, for the error boxes that block
		/// under Xvfb.
		/// </summary>
		public static void StartDismissing()
		{
			dismissing = true;
			dismisser = new Thread(new ThreadStart(PressReturn));
			dismisser.IsBackground = true;
			dismisser.Start();
		}

		public static void StopDismissing()
		{
			dismissing = false;
			dismisser.Join();
		}

		private static void PressReturn()
		{
			while (dismissing)
			{
				Thread.Sleep(500);
				Process.Start("xdotool", "key Return").WaitForExit();
			}
		}
	}
}
