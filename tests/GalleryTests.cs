using System.IO;
using System.Xml;
using Microsoft.Win32;
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class GalleryTests
	{
		private const string SkuKey = "Software\\MellaDor\\DigitalImaging\\Services\\SKU";
		private const string ServicesKey = Installed.BaseKey + "\\Services";
		private const string SharingKey = Installed.BaseKey + "\\InstantShare";

		/// <summary>
		/// Intent 99 is the print order; IMG_9 is not in the map, so only IMG_3 gets ordered.
		/// </summary>
		private static readonly string OrderPrints = "<intents>"
			+ EServiceTests.File("IMG_3.JPG", EServiceTests.Intent("99", "Prints") + EServiceTests.Intent("1", "Mail"))
			+ EServiceTests.File("IMG_9.JPG", EServiceTests.Intent("99", "Prints")) + "</intents>";

		private static void AssertFiles(XmlDocument list, string[] files)
		{
			XmlNodeList nodes = list.SelectNodes("printlist/files/file");
			Assert.Equal(files.Length, nodes.Count);
			for (int i = 0; i < files.Length; i++)
			{
				Assert.Equal(files[i], nodes[i].InnerText);
				// Sequence counts from 1; type is the extension without its dot.
				Assert.Equal((i + 1).ToString(), nodes[i].Attributes["sequence"].Value);
				Assert.Equal(Path.GetExtension(files[i]).Substring(1), nodes[i].Attributes["type"].Value);
			}
		}

		[Fact]
		public void LaunchGalleryListsTheNewFilesAndThePanoramas()
		{
			Installed.ClearLog();
			// The remembered panoramas are static, so they are cleared before and after to keep
			// other tests' files out.
			MpvWriter.GetPanoFiles().Clear();
			MpvWriter.RememberFile("/photos/IMG_1-P.jpg");
			new GalleryLauncher().LaunchGallery(Installed.Map);
			MpvWriter.GetPanoFiles().Clear();

			// IMG_4 is left out since the map marks it found, not new; the remembered panorama
			// comes last.
			AssertFiles(Installed.Job("VPSFile.xml"), new string[] { Path.Combine(Installed.Photos, "IMG_1.JPG"),
				Path.Combine(Installed.Photos, "IMG_2.JPG"), Path.Combine(Installed.Photos, "IMG_3.JPG"), "/photos/IMG_1-P.jpg" });
			Assert.Contains("hpqvpswp.exe -view " + Path.GetTempPath() + "VPSFile.xml", Installed.ReadLog());
		}

		[Fact]
		public void OrderingPrintsOnlineSendsTheNewFilesAndTheOrderedOnes()
		{
			Installed.ClearLog();
			GalleryLauncher gallery = new GalleryLauncher();
			Assert.True(gallery.IsSnapfishISAvailable());
			Assert.Equal((int) SFLAUNCH.SUCCESS, gallery.ExecuteSnapfishIntent(OrderPrints, Installed.Map));

			AssertFiles(Installed.Job("VPSIFile.xml"), new string[] { Path.Combine(Installed.Photos, "IMG_3.JPG") });
			// The full list still holds all three new files, the ordered one included.
			Assert.Equal(3, Installed.Job("VPSFile.xml").SelectNodes("printlist/files/file").Count);
			Assert.Contains("hpqvpswp.exe -snapfish " + Path.GetTempPath() + "VPSFile.xml " + Path.GetTempPath() + "VPSIFile.xml",
				Installed.ReadLog());
		}

		[Fact]
		public void OrderingPrintsOnlineNeedsAnOrderAndAService()
		{
			GalleryLauncher gallery = new GalleryLauncher();
			Assert.Equal((int) SFLAUNCH.BADPARAM, gallery.ExecuteSnapfishIntent("", Installed.Map));
			string mailOnly = "<intents>" + EServiceTests.File("IMG_3.JPG", EServiceTests.Intent("1", "Mail")) + "</intents>";
			Assert.Equal((int) SFLAUNCH.NOINTENTS, gallery.ExecuteSnapfishIntent(mailOnly, Installed.Map));
			try
			{
				// Without service 30 and without the SKU value, ordering online finds no service.
				Installed.SetValue(Registry.LocalMachine, SharingKey, "Services", "12,31");
				Assert.False(gallery.HaveBluestar());
				Assert.Equal((int) SFLAUNCH.NOSNAPFISH, gallery.ExecuteSnapfishIntent(OrderPrints, Installed.Map));

				Installed.ClearLog();
				// The SKU value takes the other route: -share with the full list and no order
				// list.
				Installed.SetValue(Registry.LocalMachine, SkuKey, "JalvaVia-2002-06", "1");
				Assert.True(gallery.HaveBluestar());
				Assert.Equal((int) SFLAUNCH.SUCCESS, gallery.ExecuteSnapfishIntent(OrderPrints, Installed.Map));
				Assert.Equal("hpqvpswp.exe -share " + Path.GetTempPath() + "VPSFile.xml", Installed.ReadLog().Trim());

				// Without a sharing server the region check of the system library answers.
				Installed.DeleteKey(Registry.LocalMachine, SharingKey);
				Assert.False(gallery.IsSnapfishISAvailable());
				Installed.SetValue(Registry.LocalMachine, ServicesKey, "Snapfish", 1);
				Assert.True(gallery.IsSnapfishISAvailable());
			}
			finally
			{
				// Reinstall puts back the sharing key with service 30; the Services key has no
				// installed value, so it is deleted outright.
				Installed.DeleteKey(Registry.LocalMachine, ServicesKey);
				Installed.Reinstall();
			}
		}
	}
}
