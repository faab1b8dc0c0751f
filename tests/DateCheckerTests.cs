/*
 * Tests DateChecker on date XML built by the helpers and the map from Installed. The tests cover
 * which photo dates count as suspicious and how the date range is reported and shifted. They also
 * check that AdjustPhotoDates writes the shifted dates to the mapped PC files.
 */
using System;
using System.Globalization;
using System.IO;
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class DateCheckerTests
	{
		/// <summary>
		/// The modified time uses the invariant MM/dd/yyyy HH:mm:ss form, the same form the
		/// assertions look for in GetDateInfoXml.
		/// </summary>
		private static string File(string cameraPath, DateTime modified)
		{
			return "<file><camerapath>" + cameraPath + "</camerapath><modified>"
				+ modified.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "</modified></file>";
		}

		private static string DateXml(string files)
		{
			return "<dateInfo><fileInfo>" + files + "</fileInfo></dateInfo>";
		}

		[Fact]
		public void OldDatesAreFoundShiftedAndWrittenToThePhotos()
		{
			// Yesterday's date is the recent photo, which stays out of the suspicious count and
			// keeps its date; the two 2003 dates are the suspicious pair.
			DateTime yesterday = DateTime.Now.AddDays(-1);
			IDateChecker checker = new DateChecker();
			checker.DateInfo = DateXml(File("/mnt/DCIM/100/IMG_1.JPG", new DateTime(2003, 1, 10, 10, 0, 0))
				+ File("/mnt/DCIM/100/IMG_2.JPG", new DateTime(2003, 1, 13, 10, 0, 0))
				+ File("/mnt/DCIM/100/IMG_3.JPG", yesterday));
			checker.FileMapping = Installed.Map;

			Assert.Equal(2, checker.NumSuspicious);
			Assert.Equal(3, checker.NumPhotos);
			Assert.True(checker.HasSuspiciousDates);
			Assert.Equal(new DateTime(2003, 1, 10).ToLongDateString(), checker.FirstDate);
			Assert.Equal(new DateTime(2003, 1, 13).ToLongDateString(), checker.LastDate);

			// The first suspicious date moves to 1 June 2020; the three-day gap to 13 January
			// carries over, so the last becomes 4 June.
			checker.NewFirstDate = "06/01/2020 10:00:00";
			Assert.Equal(new DateTime(2020, 6, 4).ToLongDateString(), checker.NewLastDate);
			string shifted = checker.GetDateInfoXml();
			Assert.Contains("06/01/2020 10:00:00", shifted);
			Assert.Contains("06/04/2020 10:00:00", shifted);
			Assert.Contains(yesterday.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), shifted);

			checker.AdjustPhotoDates();
			Assert.Equal(new DateTime(2020, 6, 1, 10, 0, 0), System.IO.File.GetLastWriteTime(Path.Combine(Installed.Photos, "IMG_1.JPG")));
			Assert.Equal(new DateTime(2020, 6, 4, 10, 0, 0), System.IO.File.GetLastWriteTime(Path.Combine(Installed.Photos, "IMG_2.JPG")));

			// BadDeviceDate flags an old date and one three days ahead, but not the current time.
			Assert.True(checker.BadDeviceDate("<date>01/10/2003 10:00:00</date>"));
			Assert.True(checker.BadDeviceDate("<date>" + DateTime.Now.AddDays(3).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "</date>"));
			Assert.False(checker.BadDeviceDate("<date>" + DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "</date>"));
		}

		[Fact]
		public void ARangeWiderThan120DaysAndFilesOutsideDcimAreNotSuspicious()
		{
			IDateChecker checker = new DateChecker();
			checker.DateInfo = DateXml(File("/mnt/DCIM/100/IMG_1.JPG", new DateTime(2003, 1, 10))
				+ File("/mnt/DCIM/100/IMG_2.JPG", new DateTime(2003, 6, 10)));
			// Both old dates still count as suspicious, but their spread of over 120 days turns
			// HasSuspiciousDates off.
			Assert.Equal(2, checker.NumSuspicious);
			Assert.False(checker.HasSuspiciousDates);

			// Setting DateInfo again replaces the earlier photos; a camera path outside a DCIM
			// folder is counted but not suspicious.
			checker.DateInfo = DateXml(File("/mnt/MISC/IMG_1.JPG", new DateTime(2003, 1, 10)));
			Assert.Equal(1, checker.NumPhotos);
			Assert.Equal(0, checker.NumSuspicious);
			Assert.False(checker.HasSuspiciousDates);
		}
	}
}
