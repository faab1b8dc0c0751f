/*
 * Tests PanoramaRequester against the installed stitcher and against scripts that exit with chosen
 * codes. The tests check the job file it writes and the order of files by placement. They check
 * how exit codes and bad layouts become failure counts. They also cover the print-list job used
 * when only the ArcSoft key is present, and TestHPStitching over a folder tree. Registry changes
 * are undone in finally blocks through Reinstall.
 */
using System.IO;
using System.Xml;
using Microsoft.Win32;
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class PanoramaTests
	{
		/// <summary>
		/// This is the XML_Import key that Install writes; deleting it removes the stitcher it
		/// names.
		/// </summary>
		private const string HpKey = Installed.BaseKey + "\\Panorama Stitching\\XML_Import";
		private const string ArcSoftKey = "SOFTWARE\\ArcSoft\\Panorama Maker\\XML_Import";

		/// <summary>
		/// IMG_1 at placement 0,0 and IMG_2 at 1,0 form panorama P1.
		/// </summary>
		private static readonly string FirstPanorama = EServiceTests.File("IMG_1.JPG", EServiceTests.Panorama("P1", "0,0"))
			+ EServiceTests.File("IMG_2.JPG", EServiceTests.Panorama("P1", "1,0"));
		private static readonly string OnePanorama = "<intents>" + FirstPanorama + "</intents>";
		// The second panorama's files are listed against their placement order.
		private static readonly string TwoPanoramas = "<intents>" + FirstPanorama
			+ EServiceTests.File("IMG_3.JPG", EServiceTests.Panorama("P2", "1,0"))
			+ EServiceTests.File("IMG_4.JPG", EServiceTests.Panorama("P2", "0,0")) + "</intents>";

		private static string Photo(string name)
		{
			return Path.Combine(Installed.Photos, name);
		}

		/// <summary>
		/// A failure can bring up an error box, so each run is wrapped with the Return-pressing
		/// thread.
		/// </summary>
		private static int Stitch(string intent)
		{
			Installed.StartDismissing();
			int failures = new PanoramaRequester().SExecute(intent, Installed.Map, "1");
			Installed.StopDismissing();
			return failures;
		}

		/// <summary>
		/// Points AppName at a script that logs its start and exits with the given code, so the
		/// exit code alone drives the result.
		/// </summary>
		private static int StitchWith(int exitCode, string intent)
		{
			Installed.Script("stitch" + exitCode, exitCode);
			Installed.SetValue(Registry.LocalMachine, HpKey, "AppName", "stitch" + exitCode + ".exe");
			return Stitch(intent);
		}

		[Fact]
		public void SExecuteStitchesEachPanoramaInPlacementOrderAndRemembersTheOutput()
		{
			Installed.ClearLog();
			MpvWriter.GetPanoFiles().Clear();
			PanoramaRequester requester = new PanoramaRequester();
			Assert.True(requester.Available());
			Assert.Equal(2, requester.Count(TwoPanoramas));
			// Both panoramas are expected to stitch with no failure.
			Assert.Equal(0, requester.SExecute(TwoPanoramas, Installed.Map, "1"));

			XmlNodeList files = Installed.Job("Panorama.XML").SelectNodes("PanoramaDefinition/files/file");
			// Panorama.XML holds P2's files, the last job written; IMG_4 at 0,0 comes before IMG_3
			// at 1,0 despite the listing order.
			Assert.Equal(Photo("IMG_4.JPG"), files[0].InnerText);
			Assert.Equal(Photo("IMG_3.JPG"), files[1].InnerText);
			// Two log lines show one stitcher start per panorama.
			Assert.Equal(2, Installed.ReadLog().Split('\n').Length - 1);
			Assert.Contains("stitcher.exe " + Path.GetTempPath() + "Panorama.XML", Installed.ReadLog());
			// Each remembered output is named after the panorama's last file in placement order,
			// with -P.jpg added: IMG_2 for P1 and IMG_3 for P2.
			Assert.Equal(new object[] { Installed.Photos + "\\IMG_2-P.jpg", Installed.Photos + "\\IMG_3-P.jpg" },
				MpvWriter.GetPanoFiles().ToArray());
			MpvWriter.GetPanoFiles().Clear();

			// Null intent text stitches nothing and reports no failure.
			Assert.Equal(0, Stitch(null));
		}

		[Fact]
		public void TheStitchersExitCodeDecidesTheFailures()
		{
			try
			{
				// Exit code 2 counts one failure for the single panorama.
				Assert.Equal(1, StitchWith(2, OnePanorama));

				MpvWriter.GetPanoFiles().Clear();
				// Exit code 10 counts as success, and the output is still remembered.
				Assert.Equal(0, StitchWith(10, OnePanorama));
				Assert.Equal(new object[] { Installed.Photos + "\\IMG_2-P.jpg" }, MpvWriter.GetPanoFiles().ToArray());
				MpvWriter.GetPanoFiles().Clear();

				Installed.ClearLog();
				// Exit code 11 fails both panoramas after a single stitcher start, so the second
				// panorama is not run.
				Assert.Equal(2, StitchWith(11, TwoPanoramas));
				Assert.Equal(1, Installed.ReadLog().Split('\n').Length - 1);
			}
			finally
			{
				Installed.Reinstall();
			}
		}

		[Fact]
		public void AMissingPlacementOrASecondRowFailsThatPanoramaAlone()
		{
			Installed.ClearLog();
			// P1 lacks its 1,0 image and P2's layout asks for a height of 2, so both fail and
			// nothing is started.
			string faults = "<intents>" + EServiceTests.File("IMG_1.JPG", EServiceTests.Panorama("P1", "0,0"))
				+ EServiceTests.File("IMG_3.JPG", EServiceTests.Panorama("P2", "0,0").Replace("height=\"1\"", "height=\"2\""))
				+ EServiceTests.File("IMG_4.JPG", EServiceTests.Panorama("P2", "1,0")) + "</intents>";
			Assert.Equal(2, Stitch(faults));
			Assert.Equal("", Installed.ReadLog());
		}

		[Fact]
		public void WithoutAStitcherEveryPanoramaFails()
		{
			try
			{
				// With the key gone, Available is false and every panorama counts as a failure.
				Installed.DeleteKey(Registry.LocalMachine, HpKey);
				Assert.False(new PanoramaRequester().Available());
				Assert.Equal(2, Stitch(TwoPanoramas));
			}
			finally
			{
				Installed.Reinstall();
			}
		}

		[Fact]
		public void WithOnlyArcSoftTheJobFileIsAPrintList()
		{
			Installed.ClearLog();
			MpvWriter.GetPanoFiles().Clear();
			try
			{
				Installed.DeleteKey(Registry.LocalMachine, HpKey);
				// Only the ArcSoft key remains; a script exiting 1 makes both panoramas fail and
				// remembers no output.
				Installed.SetValue(Registry.LocalMachine, ArcSoftKey, "XmlVersion", "2.0");
				Installed.SetValue(Registry.LocalMachine, ArcSoftKey, "AppName", Installed.Script("stitch1", 1));
				Assert.Equal(2, Stitch(TwoPanoramas));
				Assert.Empty(MpvWriter.GetPanoFiles());

				Installed.ClearLog();
				Installed.SetValue(Registry.LocalMachine, ArcSoftKey, "AppName", Path.Combine(Installed.Bin, "stitcher.exe"));
				Installed.StartDismissing();
				// The map's photo folder becomes R&amp;D, escaped for the map XML, so the job file
				// must read it back as R&D.
				int failures = new PanoramaRequester().SExecute(TwoPanoramas, Installed.Map.Replace(Installed.Photos, Photo("R&amp;D")), "1");
				Installed.StopDismissing();
				Assert.Equal(0, failures);
			}
			finally
			{
				Installed.DeleteKey(Registry.LocalMachine, ArcSoftKey);
				Installed.Reinstall();
			}
			XmlDocument job = Installed.Job("Panorama.XML");
			// This job is a printlist whose output folder is the folder of the mapped photos.
			Assert.Equal(Photo("R&D"), job.SelectSingleNode("printlist/parameters/save/outputfolder").InnerText);
			XmlNodeList files = job.SelectNodes("printlist/files/file");
			Assert.Equal(Photo("R&D/IMG_4.JPG"), files[0].InnerText);
			Assert.Equal(Photo("R&D/IMG_3.JPG"), files[1].InnerText);
			Assert.Contains("stitcher.exe " + Path.GetTempPath() + "Panorama.XML", Installed.ReadLog());
			// On success, the outputs of both panoramas are remembered.
			Assert.Equal(2, MpvWriter.GetPanoFiles().Count);
			MpvWriter.GetPanoFiles().Clear();
		}

		[Fact]
		public void TestHPStitchingStitchesEachFolderIntoTheOutputFolder()
		{
			Installed.ClearLog();
			string input = Path.Combine(Installed.Dir, "panoramas");
			string output = Path.Combine(Installed.Dir, "stitched");
			Directory.CreateDirectory(Path.Combine(input, "beach"));
			System.IO.File.WriteAllText(Path.Combine(input, "beach/B.JPG"), "");
			System.IO.File.WriteAllText(Path.Combine(input, "beach/A.JPG"), "");

			// Passing true writes "true" as the exposureadj value.
			new PanoramaRequester().TestHPStitching(input, output, true);

			XmlDocument job = Installed.Job("TestPano.XML");
			Assert.Equal(output, job.SelectSingleNode("PanoramaDefinition/parameters/save/outputfolder").InnerText);
			Assert.Equal("true", job.SelectSingleNode("PanoramaDefinition/parameters/layout/exposureadj").InnerText);
			XmlNodeList files = job.SelectNodes("PanoramaDefinition/files/file");
			// A.JPG is listed before B.JPG even though B was written first.
			Assert.Equal(Path.Combine(input, "beach/A.JPG"), files[0].InnerText);
			Assert.Equal(Path.Combine(input, "beach/B.JPG"), files[1].InnerText);
			Assert.Contains("stitcher.exe " + Path.GetTempPath() + "TestPano.XML", Installed.ReadLog());
		}
	}
}
