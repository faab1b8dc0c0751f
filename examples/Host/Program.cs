/*
 * Command-line driver that reads the files named in its arguments and passes their text to the
 * VeltaTro requesters, the gallery launcher or the date checker, printing what each returns. The
 * first argument picks the branch, and each branch needs a minimum argument count; any other input
 * prints the usage text and returns 1. The date branch depends on order: the date XML and map are
 * set before the counts and dates are read, and NewFirstDate is set before NewLastDate is printed
 * and the photo dates are written.
 */
using System;
using System.IO;
using VeltaTro;

namespace Host
{
	/// <summary>
	/// Does the photo-unload host's part: reads the files named on its command line and calls the
	/// library as the host would after a camera is read.
	/// </summary>
	public class Program
	{
		private const string usage =
			"Host print|eservice|panorama INTENTFILE MAPFILE [CUEID]\n" +
			"Host gallery DETAILSFILE\n" +
			"Host snapfish INTENTFILE DETAILSFILE\n" +
			"Host dates DATEFILE MAPFILE NEWFIRSTDATE";

		public static int Main(string[] args)
		{
			string command = args.Length > 0 ? args[0] : "";
			if ((command == "print" || command == "eservice" || command == "panorama") && args.Length >= 3)
			{
				IIntentRequester requester;
				if (command == "print")
				{
					requester = new PrintRequester();
				}
				else if (command == "eservice")
				{
					requester = new EServiceRequester();
				}
				else
				{
					requester = new PanoramaRequester();
				}
				string intent = File.ReadAllText(args[1]);
				// Without a fourth argument the cue id defaults to "1".
				string cueId = args.Length > 3 ? args[3] : "1";
				Console.WriteLine("Available: " + requester.Available());
				Console.WriteLine("Count: " + requester.Count(intent));
				Console.WriteLine("SExecute: " + requester.SExecute(intent, File.ReadAllText(args[2]), cueId));
				return 0;
			}
			if (command == "gallery" && args.Length >= 2)
			{
				new GalleryLauncher().LaunchGallery(File.ReadAllText(args[1]));
				return 0;
			}
			if (command == "snapfish" && args.Length >= 3)
			{
				int result = new GalleryLauncher().ExecuteSnapfishIntent(File.ReadAllText(args[1]), File.ReadAllText(args[2]));
				// The integer is cast to SFLAUNCH so that the code's name is printed; a value
				// outside the enum prints as the bare number.
				Console.WriteLine((SFLAUNCH) result);
				return 0;
			}
			if (command == "dates" && args.Length >= 4)
			{
				IDateChecker checker = new DateChecker();
				checker.DateInfo = File.ReadAllText(args[1]);
				checker.FileMapping = File.ReadAllText(args[2]);
				Console.WriteLine("Suspicious: " + checker.NumSuspicious + " of " + checker.NumPhotos);
				Console.WriteLine("Dates: " + checker.FirstDate + " - " + checker.LastDate);
				checker.NewFirstDate = args[3];
				Console.WriteLine("New dates: " + checker.NewFirstDate + " - " + checker.NewLastDate);
				checker.AdjustPhotoDates();
				return 0;
			}
			Console.WriteLine(usage);
			return 1;
		}
	}
}
