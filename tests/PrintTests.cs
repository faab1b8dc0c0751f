/*
 * Tests the DPOF print flow: DpofParser turns job text into items, and PrintRequester counts
 * copies, checks availability and writes PrintJob.xml before starting the print program. File
 * paths come from the map handed to SExecute. The shared Installed fixture supplies registry keys,
 * photo folders and a log, so a test that changes the registry restores it with Reinstall.
 */
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class PrintTests
	{
		/// <summary>
		/// Builds one CRLF-separated [JOB] block with a quoted source under ../DCIM/100/; quantity
		/// is text so tests can pass non-numeric values.
		/// </summary>
		private static string Job(string type, string quantity, string image)
		{
			return "[JOB]\r\nPRT PID = 001\r\nPRT TYP = " + type + "\r\nPRT QTY = " + quantity
				+ "\r\nIMG FMT = EXIF2 -J\r\n<IMG SRC = \"../DCIM/100/" + image + "\">\r\n";
		}

		[Fact]
		public void CountAddsTheCopiesOfEveryImage()
		{
			// Two copies of IMG_1 plus one of IMG_2 give 3.
			string dpof = Job("STD", "002", "IMG_1.JPG") + Job("STD", "001", "IMG_2.JPG");
			Assert.Equal(3, new PrintRequester().Count(dpof));
		}

		[Fact]
		public void SExecuteWritesOneOrderPerMappedImageAndStartsThePrintProgram()
		{
			Installed.ClearLog();
			PrintRequester printer = new PrintRequester();
			Assert.True(printer.Available());
			string dpof = "[HDR]\r\nGEN REV = 01.10\r\n" + Job("STD", "002", "IMG_1.JPG") + Job("IDX", "001", "IMG_2.JPG")
				+ Job("STD", "001", "IMG_9.JPG") + Job("STD", "003", "IMG_3.JPG");
			// The test expects only IMG_1 (2 copies) and IMG_3 (3 copies) to become orders: the
			// IDX job and IMG_9 are left out.
			Assert.Equal(0, printer.SExecute(dpof, Installed.Map, "1"));

			XmlNodeList orders = Installed.Job("PrintJob.xml").SelectNodes("PrintOrder/ImageOrder");
			Assert.Equal(2, orders.Count);
			Assert.Equal(Path.Combine(Installed.Photos, "IMG_1.JPG"), orders[0]["FilePath"].InnerText);
			Assert.Equal("2", orders[0]["NumCopies"].InnerText);
			Assert.Equal(Path.Combine(Installed.Photos, "IMG_3.JPG"), orders[1]["FilePath"].InnerText);
			Assert.Equal("3", orders[1]["NumCopies"].InnerText);
			Assert.Contains("hpqqpawp.exe -unloader " + Path.GetTempPath() + "PrintJob.xml", Installed.ReadLog());

			// A later unload with another map takes its paths from that map.
			printer.SExecute(Job("STD", "001", "IMG_1.JPG"), Installed.Map.Replace(Installed.Photos, Installed.Dir), "2");
			Assert.Equal(Path.Combine(Installed.Dir, "IMG_1.JPG"),
				Installed.Job("PrintJob.xml").SelectSingleNode("PrintOrder/ImageOrder/FilePath").InnerText);
		}

		[Fact]
		public void ParseSkipsTheHeaderBadQuantitiesAndBadImagesAndKeepsAClosingIndexPrint()
		{
			// The IMG line before any [JOB] is ignored and "many" yields one copy. The unquoted
			// source is skipped but the quoted one in its job is kept, and the closing IDX job
			// stays.
			string dpof = "<IMG SRC = \"../DCIM/100/IMG_0.JPG\">\r\n" + Job("STD", "many", "IMG_1.JPG")
				+ "[JOB]\r\nPRT QTY = 004\r\n<IMG SRC = ../DCIM/100/IMG_2.JPG>\r\n<IMG SRC = \"../DCIM/100/IMG_3.JPG\">\r\n"
				+ Job("IDX", "001", "IMG_4.JPG");
			ArrayList items = new DpofParser(dpof).Parse();
			Assert.Equal(3, items.Count);
			DpofItem first = (DpofItem) items[0];
			Assert.Equal(1, first.Copies);
			Assert.Equal(new string[] { "../DCIM/100/IMG_1.JPG" }, ToArray(first));
			DpofItem second = (DpofItem) items[1];
			Assert.Equal(4, second.Copies);
			Assert.Equal(new string[] { "../DCIM/100/IMG_3.JPG" }, ToArray(second));
			Assert.True(((DpofItem) items[2]).IndexPrint);
		}

		private static string[] ToArray(DpofItem item)
		{
			string[] images = new string[item.GetImages().Count];
			item.GetImages().CopyTo(images, 0);
			return images;
		}

		[Fact]
		public void AvailableNeedsTheKeyAndAProgramOfVersionFive()
		{
			string gallery = Installed.BaseKey + "\\HP Photo & Imaging Gallery";
			try
			{
				// A version-0 ProgramPath fails the check, and so does a missing key.
				Installed.SetValue(Registry.LocalMachine, gallery, "ProgramPath", Installed.Script("old", 0));
				Assert.False(new PrintRequester().Available());
				Installed.DeleteKey(Registry.LocalMachine, gallery);
				Assert.False(new PrintRequester().Available());
			}
			finally
			{
				Installed.Reinstall();
			}
		}
	}
}
