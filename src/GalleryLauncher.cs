/*
 * Builds printlist XML files in the temp folder and passes them to the external hpqvpswp program,
 * either to view a gallery or to run its -snapfish or -share mode. Entries come from two XML
 * texts: a details text listing pc paths with a status, and a camera intent text whose intents
 * with id 99 pick images by camera file name, which ImageMapFile resolves to pc paths.
 * ExecuteSnapfishIntent writes the intent list first, then checks IsSnapfishISAvailable and
 * HaveBluestar, then writes the list of files not yet found plus the files remembered by
 * MpvWriter, and builds the command line. Both launch paths write the same VPSFile.xml temp path,
 * so a later call overwrites the earlier file.
 */
namespace VeltaTro
{
	using System.IO;
	using System.Xml;
	using System;
	using System.Collections;
	using System.Collections.Specialized;

	public class GalleryLauncher : IGalleryLauncher
	{
	public void LaunchGallery(string detailsFile)
		{
			// GetTempPath ends with a separator, so plain concatenation gives a valid path;
			// detailsFile is XML text rather than a path, since FileList hands it to LoadXml.
			string tempFile = System.IO.Path.GetTempPath()+@"VPSFile.xml";
			CreateVPSXmlFile(detailsFile, tempFile);
			string arguments = "-view \"" + tempFile + "\"";
			AppLauncher.RunApplication ("hpqvpswp", "", arguments);
		}

		/// <summary>
		/// Returns an SFLAUNCH code cast to int: BADPARAM for an empty intent string, NOINTENTS
		/// when no intent resolves to an image, NOSNAPFISH when the service checks fail and
		/// HaveBluestar is false, and SUCCESS otherwise. A null intentXml passes the empty check,
		/// makes LoadXml throw inside CreateVPSIntentFile, and so ends as NOINTENTS.
		/// </summary>
		public int ExecuteSnapfishIntent(string intentXml, string detailsFile)
		{
			HP.Utilities.Log.Append ("VeltaTro", "LaunchSnapfishGallery - begin");
			string tempFile = System.IO.Path.GetTempPath()+@"VPSIFile.xml";
			bool haveSnapfishIntent = false;
			bool callingBluestar = false;

			if (intentXml == "")
			{
				HP.Utilities.Log.Append ("VeltaTro", "Empty intent file passed in - error");
				return (int) SFLAUNCH.BADPARAM;
			}

			// The intent list is saved to VPSIFile.xml before any availability check, so the file
			// exists even when NOSNAPFISH is returned.
			haveSnapfishIntent = CreateVPSIntentFile(intentXml, detailsFile, tempFile);

			if (haveSnapfishIntent == false)
			{
				HP.Utilities.Log.Append ("VeltaTro", "No snapfish intents parsed - not doing snapfish");			
				return (int) SFLAUNCH.NOINTENTS;
			}

			try
			{
				// When the service is not reported, the HaveBluestar registry check decides
				// whether to carry on in share mode instead of giving up.
				if (!IsSnapfishISAvailable())
				{
					HP.Utilities.Log.Append ("VeltaTro", "Snapfish is not available in this region via IS");
					if (HaveBluestar() && (haveSnapfishIntent == true))
					{
						HP.Utilities.Log.Append ("VeltaTro", "Have bluestar order prints so continueing with intent");
						callingBluestar = true;
					}
					else
					{					
						HP.Utilities.Log.Append ("VeltaTro", "GalleryLauncher - not bluestar and no snapfish via IS or no sf intent");			
						return (int) SFLAUNCH.NOSNAPFISH;
					}
				}
			}

			catch
			{
				// Reached when the checks above throw, for example when the fallback inside
				// IsSnapfishISAvailable throws; the same fallback is then tried again here, and an
				// exception from it leaves this method.
				HP.Utilities.Log.Append ("VeltaTro", "Exception asking IS about Snapfish");
				HP.Utilities.Log.Append ("VeltaTro", "This probably means hpqislib.dll is a pre-Shrek64 version");
				HP.Utilities.Log.Append ("VeltaTro", "Using the bbfe region and sku checks for Snapfish");

				// See if snapfish is enabled
				HPQUTILLib.ISystem s = new HPQUTILLib.SystemClass();
				int snapfishResult = s.IsSnapfishAvailable();
				HP.Utilities.Log.Append ("VeltaTro", "HPqUtil.System.IsSnapfishAvailable returned " + snapfishResult.ToString());

				// Zero means not available; any other value lets the flow go on as if the service
				// were present, with callingBluestar still false.
				if (snapfishResult == 0)
				{
					if (HaveBluestar() && (haveSnapfishIntent==true))
					{
						HP.Utilities.Log.Append ("VeltaTro", "Have bluestar order prints so continueing with intent");
						callingBluestar = true;
					}
					else
					{
						HP.Utilities.Log.Append ("VeltaTro", "GalleryLauncher - not bluestar and no snapfish via IS or no sf intent");						
						return (int) SFLAUNCH.NOSNAPFISH;
					}					
				}
			}

			// create the VPS file with the files that still have to be loaded
			string newFile = System.IO.Path.GetTempPath()+@"VPSFile.xml";
			// This list holds the details entries whose status is not 'found' plus every file
			// remembered by MpvWriter, and it is saved even when empty.
			int numFiles = CreateVPSXmlFile(detailsFile, newFile);
			if (numFiles == 0)
			{
				// With no such files, the intent list moves to the first argument slot and the
				// second becomes empty, giving -snapfish "<temp>VPSIFile.xml" "".
				if (haveSnapfishIntent)
				{
					HP.Utilities.Log.Append ("VeltaTro", "There weren't any new files unloaded, but handle Snapfish intents anyway");
					newFile = tempFile;
					tempFile = "";
				}
				else
				{
					HP.Utilities.Log.Append ("VeltaTro", "No new files unloaded and no Snapfish intents - so no snapfish");
					return (int) SFLAUNCH.NUMFILES;
				}
			}

			// now run the snapfish wrapper
			string arguments = "-snapfish \"" + @newFile + "\" \"" + tempFile + "\"";
			// Share mode takes only the first path, so after the swap above it may be the intent
			// list rather than the file list.
			if (callingBluestar)
			{
				// Using Bluestar - To get to the share tab, we are supposed to call with different params
				HP.Utilities.Log.Append ("VeltaTro", "Bluestar - so have to send albumFileName to share tab");
				arguments = "-share \"" + @newFile + "\"";
			}
			HP.Utilities.Log.Append ("VeltaTro", "Calling vps wrapper for snapfish with argument = " + arguments);
			try
			{
				AppLauncher.RunApplication ("hpqvpswp", "", arguments);
			}
			catch
			{
				HP.Utilities.Log.Append ("VeltaTro", "Exception running VPS wrapper for snapfish");
			}

			// A failed launch is only logged, so SUCCESS means the lists were written and a launch
			// was tried.
			return (int) SFLAUNCH.SUCCESS;
		}

		/// <summary>
		/// Asks InstantShareServerAPI for the service class with type id 30: non-null means
		/// available, null means not. If that call throws, the answer comes from
		/// ISystem.IsSnapfishAvailable instead, where zero gives false and any other value true.
		/// </summary>
		public bool IsSnapfishISAvailable()
		{
			HP.Utilities.Log.Append ("VeltaTro", "IsSnapfishISAvailable - starting");

			try
			{
				// See if snapfish is available in this region
				HP.InstantShare.InstantShareServerAPI instantshareApi = HP.InstantShare.InstantShareServerAPI.Instance();
				int SERVICE_TYPEID_SNAPFISH_C4_DB = 30;
				HP.InstantShare.ServiceClassInfo service = instantshareApi.GetServiceClassInfo(SERVICE_TYPEID_SNAPFISH_C4_DB);
				if (service != null)
				{
					HP.Utilities.Log.Append ("VeltaTro", "Instant Share says Snapfish is available");
					return true;
				}
				HP.Utilities.Log.Append ("VeltaTro", "GalleryLauncher - no Snapfish via Instant Share");
				return false;
			}
			catch(Exception e)
			{
				HP.Utilities.Log.Append ("VeltaTro", "Exception asking IS about Snapfish:" + e.Message);
				HP.Utilities.Log.Append ("VeltaTro", "This probably means hpqislib.dll is a pre-Shrek64 version");
				HP.Utilities.Log.Append ("VeltaTro", "Using the bbfe region and sku checks for Snapfish");

				// See if snapfish is enabled
				HPQUTILLib.ISystem s = new HPQUTILLib.SystemClass();
				int snapfishResult = s.IsSnapfishAvailable();
				HP.Utilities.Log.Append ("VeltaTro", "HPqUtil.System.IsSnapfishAvailable returned " + snapfishResult.ToString());
				if (snapfishResult == 0)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True only when the SKU value exists under the machine-wide key; a missing key, a missing
		/// value, a non-string value that fails the cast, or any other exception gives false.
		/// </summary>
		public bool HaveBluestar()
		{
			string regPath = @"Software\MellaDor\DigitalImaging\Services\SKU";
			string skuKeyName = "JalvaVia-2002-06";

			try
			{
				Microsoft.Win32.RegistryKey skuKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
				if (skuKey == null)
				{
					return false;
				}
				string skuValue = (string)skuKey.GetValue(skuKeyName);
				skuKey.Close();
				if (skuValue == null)
				{
					HP.Utilities.Log.Append ("VeltaTro", "Gallery launcher - did not find bluestar SKU in the registry");
					return false;
				}
				HP.Utilities.Log.Append ("VeltaTro", "Gallery launcher - Found bluestar SKU in the registry");
				return true;
			}
			catch (Exception e)
			{
				HP.Utilities.Log.Append ("VeltaTro", "Gallery Launcher - exception checking for bluestar SKU - " + e.Message);
				return false;
			}
		}

		// private variables
		private static string cr = Environment.NewLine;
		
		/// <summary>
		/// Template for every printlist written here; each writer loads a fresh copy and appends
		/// file elements under printlist/files, leaving parameters empty.
		/// </summary>
		private string xmlBase = "<?xml version='1.0' ?>" + cr +
			"<printlist>" + cr +
			"<parameters /> " + cr +
			"<files />" + cr +
			"</printlist>";

		// FileList - produce a list of all files that must be imported before launching gallery or do snapfish
		private ArrayList FileList (string xmlString)
		{
			ArrayList list = new ArrayList();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml (xmlString);

			// In XPath, status!='found' is false for a file with no status child, so such entries
			// are dropped along with those marked found; each kept entry adds its pcpath text, in
			// document order.
			foreach (XmlNode node in doc.SelectNodes("fileInfo/file[status!='found']/pcpath"))
			{
				list.Add (node.InnerText);
			}

			return list;
		}

		// CreateVPSXmlFile - create the XML file that will be sent to VPS
		private int CreateVPSXmlFile (string detailsFile, string outputFileName)
		{		

			// make a list of files that must be loaded into VPS
			ArrayList fileList = FileList(detailsFile);

			// see if there are any panoramas
			ArrayList panoFiles = MpvWriter.GetPanoFiles();
			// Remembered files go after the details entries and so get the highest sequence
			// numbers; only fileList grows here, the shared list is just read.
			foreach (string f in panoFiles)
			{
				fileList.Add(f);
			}

			// Add them to the new xml file
			XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(xmlBase);
			XmlNode filesNode = doc.SelectSingleNode("printlist/files");
			int i = 1;
			foreach (string s in fileList)
			{
				XmlNode node = doc.CreateElement("file");
				node.InnerText = s;
				// Sequence numbers start at 1 in list order; for C:\pics\a.jpg the element gets
				// sequence 1 and type jpg, the extension without its dot.
				XmlNode attr = doc.CreateNode(XmlNodeType.Attribute, "sequence", "");
				attr.Value = i.ToString();
				node.Attributes.SetNamedItem (attr);
				attr = doc.CreateNode(XmlNodeType.Attribute, "type", "");
				string fileExt = Path.GetExtension(s);
				attr.Value = fileExt.Substring(1,fileExt.Length-1);
				node.Attributes.SetNamedItem (attr);
				filesNode.AppendChild(node);
				i = i + 1;
			}

			// save the new file and return the number of files
			doc.Save(outputFileName);
			// The count includes remembered MpvWriter files, so ExecuteSnapfishIntent sees a
			// non-zero count whenever any are remembered.
			return fileList.Count;
		}

		// CreateVPSIntentFile - create file to send to Snapfish
		private bool CreateVPSIntentFile (string intentXml, string detailsFile, string outputFileName)
		{		
			// Returns false, writing nothing, when parsing fails or no intent resolves to a pc
			// path; ImageMap parses the details text first, so malformed details text also ends in
			// the catch.
			HP.Utilities.Log.Append ("VeltaTro", "CreateVPSIntentFile - starting");
			ArrayList snapfishImages = new ArrayList();
			try
			{
				// Find List of snapfish intents from camera file
				XmlDocument cameraIntents = new XmlDocument();
				cameraIntents.XmlResolver = null;
				// The map is cached, so later calls with the same details reuse it.
				StringDictionary map = VeltaTro.ImageMapFile.ImageMap(detailsFile);
				cameraIntents.LoadXml(intentXml);
				// Intents with a panorama child are skipped and only an id of exactly 99 counts;
				// one intent without an id attribute makes the lookup throw, and the whole call
				// returns false.
				foreach (XmlNode node in cameraIntents.SelectNodes("/intents/file/intent[not(panorama)]"))
				{
					string intentId = node.SelectSingleNode("@id").InnerXml;
					if ("99" == intentId)
					{
						string fullPath = node.SelectSingleNode("../@path").InnerXml;
						string cameraFile = System.IO.Path.GetFileName(fullPath);
						HP.Utilities.Log.Append("VeltaTro","inserting Snapfish for VPS:" + cameraFile);
						// Matching is done on the file name only. A camera file missing from the
						// map is left out.
						if (map[cameraFile] != null)
						{
							// StringDictionary keys are case-insensitive, so IMG_1.JPG matches
							// img_1.jpg; two intents on the same camera file add its path twice.
							snapfishImages.Add(map[cameraFile]);
						}
					}
				}
			}
			catch
			{
				HP.Utilities.Log.Append ("VeltaTro", "Unhandled exception while trying to parse intent");
				return false;
			}

			if (snapfishImages.Count <= 0)
			{
				HP.Utilities.Log.Append("VeltaTro","No snapfish intents were found in the camera intent file");
				return false;
			}

			// Add them to the new xml file
			XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml(xmlBase);
			XmlNode filesNode = doc.SelectSingleNode("printlist/files");
			int i = 1;
			// Entries use the same sequence and type layout as CreateVPSXmlFile, numbered from 1
			// in intent order.
			foreach (string s in snapfishImages)
			{
				XmlNode node = doc.CreateElement("file");
				node.InnerText = s;
				XmlNode attr = doc.CreateNode(XmlNodeType.Attribute, "sequence", "");
				attr.Value = i.ToString();
				node.Attributes.SetNamedItem (attr);
				attr = doc.CreateNode(XmlNodeType.Attribute, "type", "");
				string fileExt = Path.GetExtension(s);
				attr.Value = fileExt.Substring(1,fileExt.Length-1);
				node.Attributes.SetNamedItem (attr);
				filesNode.AppendChild(node);
				i = i + 1;
			}

			// save the new file
			doc.Save(outputFileName);
			return true;
		}
	}
}
