/*
 * Tests the job file that EServiceRequester writes and the programs it starts, and the blade and
 * list files that TurboAppLauncher writes. The static Intent, File and Panorama builders produce
 * intent XML that PanoramaTests reuses.
 */
using System.IO;
using System.Xml;
using Microsoft.Win32;
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class EServiceTests
	{
		/// <summary>
		/// This is the per-user key whose InstantShareRetry value the retry test sets and then
		/// deletes.
		/// </summary>
		private const string RetryKey = "Software\\MellaDor\\DigitalImaging\\Unload";

		public static string Intent(string id, string label)
		{
			return "<intent id=\"" + id + "\" label=\"" + label + "\" category=\"Share\"><service type=\"email\"/></intent>";
		}

		public static string File(string image, string intents)
		{
			return "<file path=\"/mnt/DCIM/100/" + image + "\">" + intents + "</file>";
		}

		public static string Panorama(string panId, string placement)
		{
			return "<intent id=\"7\" label=\"Pano\" category=\"Panorama\"><panorama><panid>" + panId + "</panid><placement>"
				+ placement + "</placement><layout type=\"horizontal\" width=\"2\" height=\"1\"/></panorama></intent>";
		}

		[Fact]
		public void SExecuteGroupsTheFilesOfAnIntentAndStartsTheSharingProgram()
		{
			Installed.ClearLog();
			EServiceRequester requester = new EServiceRequester();
			// IMG_1 carries a mail intent, an id 99 intent and a panorama. IMG_2 shares the mail
			// intent and the panorama. IMG_3 has its own album intent.
			string intents = "<intents>" + File("IMG_1.JPG", Intent("1", "Mail") + Intent("99", "Prints") + Panorama("P1", "0,0"))
				+ File("IMG_2.JPG", Intent("1", "Mail") + Panorama("P1", "1,0")) + File("IMG_3.JPG", Intent("2", "Album")) + "</intents>";
			Assert.True(requester.Available());
			Assert.False(requester.RetryPending());
			// Count is expected to give 4 here, although execute.xml ends up with only intents 1
			// and 2.
			Assert.Equal(4, requester.Count(intents));
			Assert.Equal(0, requester.SExecute(intents, Installed.Map, "42"));

			XmlDocument job = Installed.Job("execute.xml");
			Assert.Equal(2, job.SelectNodes("ExecIntentList/Intent").Count);
			XmlNodeList mail = job.SelectNodes("ExecIntentList/Intent[IntentId='1']/FileList/FileProperties/FileName");
			Assert.Equal(2, mail.Count);
			// File names are the map's pcpath for each camera path, in the order the files appear.
			Assert.Equal(Path.Combine(Installed.Photos, "IMG_1.JPG"), mail[0].InnerText);
			Assert.Equal(Path.Combine(Installed.Photos, "IMG_2.JPG"), mail[1].InnerText);
			Assert.Equal("Album", job.SelectSingleNode("ExecIntentList/Intent[IntentId='2']/Label").InnerText);
			// The sharing program is started with the job path in the temp folder and the cue id
			// after -CtxID.
			Assert.Contains("hpqisiex.exe -exec " + Path.GetTempPath() + "execute.xml -CtxID 42", Installed.ReadLog());

			// Configure does not wait for the program it starts, so the log is polled until the
			// line appears.
			requester.Configure("camera1");
			Assert.Contains("hpqiscfg.exe camera1", Installed.WaitForLog("hpqiscfg.exe camera1"));
		}

		[Fact]
		public void WithNoIntentsOnlyAPendingRetryStartsTheSharingProgram()
		{
			Installed.ClearLog();
			// While no retry is pending, an empty intents element and empty text both start
			// nothing.
			new EServiceRequester().SExecute("<intents/>", Installed.Map, "5");
			new EServiceRequester().SExecute("", Installed.Map, "5");
			Assert.Equal("", Installed.ReadLog());
			try
			{
				// With the retry value set, even empty input starts the sharing program with only
				// the cue id.
				Installed.SetValue(Registry.CurrentUser, RetryKey, "InstantShareRetry", "True");
				new EServiceRequester().SExecute("", Installed.Map, "5");
				Assert.Equal("hpqisiex.exe -CtxID 5", Installed.ReadLog().Trim());
			}
			finally
			{
				Installed.DeleteKey(Registry.CurrentUser, RetryKey);
			}
		}

		[Fact]
		public void TurboAppIntentsWriteABladeFileAndAFileList()
		{
			string folder = Path.Combine(Installed.Dir, "host");
			Directory.CreateDirectory(Path.Combine(folder, "turboapps"));
			string before = Directory.GetCurrentDirectory();
			// The .trb and .txt files end up under this folder's turboapps, so the current
			// directory is switched for the calls and restored after.
			Directory.SetCurrentDirectory(folder);
			try
			{
				TurboAppLauncher launcher = new TurboAppLauncher();
				string turboApp = "<turboapp><blades><blade><Upload/></blade></blades></turboapp>";
				launcher.AddIntent("Web", turboApp, "/photos/IMG_1.JPG");
				launcher.AddIntent("Web", turboApp, "/photos/IMG_2.JPG");
			}
			finally
			{
				Directory.SetCurrentDirectory(before);
			}
			XmlDocument trb = new XmlDocument();
			trb.Load(Path.Combine(folder, "turboapps/Web.trb"));
			XmlNodeList blades = trb.SelectNodes("turboapp/blades/blade");
			Assert.Equal(2, blades.Count);
			// Two AddIntent calls still give two blades: one OpenFileList blade naming the list
			// with backslashes, then the input's Upload blade.
			Assert.Equal(folder + "\\turboapps\\Web.txt", blades[0].SelectSingleNode("OpenFileList/fileName").InnerText);
			Assert.NotNull(blades[1].SelectSingleNode("Upload"));
			// Each AddIntent appends its photo path as one line of Web.txt.
			Assert.Equal(new string[] { "/photos/IMG_1.JPG", "/photos/IMG_2.JPG" },
				System.IO.File.ReadAllLines(Path.Combine(folder, "turboapps/Web.txt")));
		}
	}
}
