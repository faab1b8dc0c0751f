using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Microsoft.Win32;

using HP.Utilities;

namespace VeltaTro
{
	public class PrintRequester : IIntentRequester
	{
		public PrintRequester()
		{
        }

        /// <summary>
        /// Returns true only when the registry key exists, its ProgramPath value is non-empty,
        /// names an existing file, and that file's major version is 5 or higher.
        /// </summary>
        public bool Available()
        {
            const string path = @"Software\MellaDor\DigitalImaging\HP Photo & Imaging Gallery";
            RegistryKey rkHPP = Registry.LocalMachine.OpenSubKey(path);
            if (rkHPP == null) return false;
            string QueueWatcher = (string)rkHPP.GetValue("ProgramPath");
            rkHPP.Close();
            if (QueueWatcher == null) return false;
            if (QueueWatcher.Length == 0) return false;
            if (!File.Exists(QueueWatcher)) return false;
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(QueueWatcher);
            if (fvi.FileMajorPart < 5) return false;
            return true;
        }

		public void Configure(string device)
		{
			// noop
		}

		public int Count(string dpofFile)
        {
            return DpofParser.DpofCounter(dpofFile);
        }

		/// <summary>
		/// Always returns 0; failures inside Execute are only logged, never reported here.
		/// </summary>
		public int SExecute(string intent, string mapFile, string cueId)
		{
			Execute(intent, mapFile, cueId);
			return 0;
		}

		/// <summary>
		/// Nothing is written or launched when the print order yields no items.
		/// </summary>
		public void Execute( string dpofFile, string mapInfo, string cueId)
		{
			// parse DPOF file
			Log.Append("VeltaTro", "PrintRequester:Execute - starting");
			DpofParser dpofParser = new DpofParser(dpofFile);
			ArrayList liDpofs = dpofParser.Parse();

			// if there are images, then let's do stuff
			if (liDpofs.Count > 0)
			{
				// get the path to the print job file
				// The name is fixed, so each run overwrites the previous job file in the temp
				// folder.
				string strPrintJobFile = Path.GetTempPath() + @"PrintJob.xml";
				Log.Append("VeltaTro", "PrintRequester - will be using file " + strPrintJobFile);

				// write the print job file
				try
				{
					WritePrintJobFile(liDpofs, 
						ImageMapFile.ImageMap(mapInfo), 
						strPrintJobFile);					
				}
				catch
				{
					Log.Append("VeltaTro", "PrintRequestor - Failure to write print job file " + strPrintJobFile);
					// Any exception while writing ends the call without launching the application.
					return;
				}

				// launch the app
				string strParms = "-unloader \"" + strPrintJobFile + @"""";
				// The path is quoted so a temp folder containing spaces reaches the application as
				// one argument.
				AppLauncher.RunApplication(@"hpqqpawp", @"", strParms);
			}
		}

		/// <summary>
		/// Writes one ImageOrder per mapped image. For example, an item with 2 copies and two
		/// mapped images gives two ImageOrder entries, each with NumCopies 2. Index prints and
		/// unmapped images are skipped, so the file may hold an empty PrintOrder.
		/// </summary>
		private void WritePrintJobFile(ArrayList dpofs,
										StringDictionary mapHash,
										string outputFile)
		{
			Log.Append("VeltaTro", "PrintRequester:WritePrintJobFile - starting");
			XmlDocument doc = new XmlDocument();

			// load the xml wrapper
			doc.LoadXml("<PrintOrder/>");

			// iterate through all of the indiviual DpofItems
			for (int i = 0; i < dpofs.Count; ++i)
			{
				Log.Append("VeltaTro", "PrintRequester:WritePrintJobFile - number of dpofs = " + dpofs.Count);
				DpofItem dpofItem = (DpofItem)dpofs[i];

				// if this guy is not an index print, continue on
				// we skip any index prints found
				if (dpofItem.IndexPrint == false)
				{
					StringCollection scFiles = dpofItem.GetImages();
					string svImageFile = "";
					// iterate through all of the images for this item
					for (int j = 0; j < scFiles.Count; ++j)
					{
						string sFilename = scFiles[j];
						// Map keys are bare file names, so the directory part is stripped before
						// the lookup.
						svImageFile = CrackPath(sFilename);

						// look up the path in the dictionary of images we have
						svImageFile = mapHash[svImageFile];

						// if there was no hit in the stringdictionary
						if (!string.IsNullOrEmpty(svImageFile))
						{
							Log.Append("VeltaTro", "PrintRequester:WritePrintJobFile - image path = " + svImageFile);

							// add the entries
							// we are appending the <ImageOrder> like you might have
							// <Books> and then appending lots of <Book> nodes to it
							XmlNode imageOrder = doc.DocumentElement.AppendChild(doc.CreateElement("ImageOrder"));

							// add the path entry
							imageOrder.AppendChild(doc.CreateElement("FilePath")).InnerText = svImageFile;

							// add the number of copies entry
							imageOrder.AppendChild(doc.CreateElement("NumCopies")).InnerText = dpofItem.Copies.ToString();
						}
					}
				}
			}
			// ok, we are ready to save the file now
			doc.Save(outputFile);
		}

		/// <summary>
		/// Returns the text after the last '/' or '\', so "A/B\C.JPG" gives "C.JPG". With no
		/// separator both indexes are -1 and the whole string is returned.
		/// </summary>
		private string CrackPath(string arg)
		{
			// locate the last '/' and '\' characters
			int lastSlash = arg.LastIndexOf("/");
			int lastBackslash = arg.LastIndexOf(@"\");

			if (lastSlash == 0 && lastBackslash == 0)return "";

			// the last chr of the string we crack off will be
			// the greater of the two found characters
			int lastChar = Math.Max(lastSlash, lastBackslash);

			// crop off the leading part
			return arg.Substring(lastChar + 1);
		}
	}
}
