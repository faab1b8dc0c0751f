using System;
using System.Xml;
using System.IO;
using HP.Utilities;
using HPQUTILLib;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;

namespace VeltaTro
{
	/// <summary>
	/// Finds the installed stitching program, writes one job file per panorama id found in the
	/// intent XML, launches the program for each, and keeps a running failure count that SExecute
	/// returns.
	/// </summary>
	public class PanoramaRequester : IIntentRequester
	{			
		const string PMKKey = @"SOFTWARE\ArcSoft\Panorama Maker\XML_Import";
		const string HpBaseKey = @"SOFTWARE\MellaDor\DigitalImaging\Panorama Stitching\XML_Import";
		const string versionKey = "XmlVersion";
		const string appPathKey = "AppName";
		private static string cr = Environment.NewLine;
		
		/// <summary>
		/// Distinct panorama ids in document order; rebuilt by every call to Count, so Execute must
		/// call Count before iterating.
		/// </summary>
		private ArrayList sequences;
		private int failures = 0;
		/// <summary>
		/// Every panorama reuses this one temp file, so each job file is overwritten before the
		/// program is started for the next panorama.
		/// </summary>
		private string panXmlFile = System.IO.Path.GetTempPath() +"Panorama.XML";

		// stitching software types
		private enum TStitchingType
		{
			STITCH_ARCSOFT = 300,
			STITCH_HP = 301,	
			NO_STITCH = 302
		}

		// generate skeletal xml doc for arcsoft stitching
		private string xmlArcsoftBase = 
			@"<?xml version='1.0' encoding='utf-8' ?>" + cr +
			@"<printlist version='2'>" +
			@"	<parameters/>" +
			@"	<files/>" + cr +
			@"</printlist>";

		// generate skeletal xml doc for hp stitching
		private string xmlHPBase = 
			@"<?xml version='1.0' encoding='utf-8' ?>" + cr +
			@"<PanoramaDefinition xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' Version='1.0'>" + cr +
			@"	<parameters>" + cr +
			@"	</parameters>" + cr +
			@"	<files/>" + cr +
			@"</PanoramaDefinition>";

		private TStitchingType StitchType = TStitchingType.NO_STITCH;
		
		/////////////////////////////////////////////////////////////////////////
		// XML strings for Arcsoft
		// 
		// <registration> - prompt for serial number.  To not prompt, use false'
		string xmlRegistration = "	<showui>true</showui>";

		// <welcome> - don't prompt for help mode.  To prompt, use true'
		string xmlWelcome = "	<showui>false</showui>";

		// <layout> - don't prompt for stitch type.  To prompt, use true'
		// 'parms: <width>, <height>, <horizwrap>
		string xmlLayout =
			@"	<showui>false</showui>" +
			@"	<width>{0}</width>" + 
			@"	<height>1</height>" + 
			@"	<horizwrap>false</horizwrap>" +
			@"	<cameralens>Automatic</cameralens>" +
			@"	<outputsize>Original</outputsize>";

		// <selection> - don't show files, do auto order.  To show files, use true'
		string xmlSelection =
			@"   <showui>false</showui>" +
			@"   <autonext>true</autonext>";

		// <confirm> - if we get here, go ahead and stitch'
		string xmlConfirm =
			@"	<showui>true</showui>" +
			@"	<autocrop>true</autocrop>" +
			@"	<autoexposure>true</autoexposure>" +
			@"	<exitoncancel>close</exitoncancel>";

		//<save> - default filename needs to be photoID'
		//'parms: <outputfolder>, <outputfile>
		string xmlSave = 
			@"	<showui>false</showui>" + cr + 
			@"	<outputfolder>{0}</outputfolder>" +
			@"	<outputfile>{1}</outputfile>" +
			@"	<outputfiletype>JPG</outputfiletype>" +
			@"	<jpegquality>90</jpegquality>";

		/////////////////////////////////////////////////////////////////////////
		// xml strings for HP stitching
		string xmlHpLayout = 
			@"	<width>{0}</width>" +
            @"	<height>1</height>" +
			@"	<exposureadj>false</exposureadj>" +
			@"	<autocrop>true</autocrop>" +
			@"	<direction>left-to-right</direction>" +
			@"	<orientation>horizontal</orientation>" +
			@"	<startposition>top-left</startposition>";

		/// <summary>
		/// Shared by both job-file builders; each one reloads a skeleton into it first, so no
		/// content carries over between panoramas.
		/// </summary>
		XmlDocument doc = new XmlDocument();

		// constants from PanoProc's resource file, for which we don't have a wrapper
		// we'll just hope they don't change
		int IDS_PANO_EXCEPTION = 5402;   
		int IDS_NO_STITCHING_SW = 5403;  
		int IDS_XML_PROBLEM = 5404;      
		int IDS_PANO_REG_ERR = 5405;     
		int IDS_PANO_RESTITCH = 5406;    
		int IDS_PANO_PSA_FAIL = 5407;    
		int IDS_TITLE = 3214;            
		

		/////////////////////////////////////////////////////////////////////////
		// public functions
		////
		//constructor
		public PanoramaRequester()
		{
		}

		// is this requester available?
		public bool Available()
		{
			// Reads the registry on every call, so the answer tracks installs and removals made
			// while the tool is running.
			SetStitchingType();
			if (StitchType == TStitchingType.NO_STITCH)
				return false;
			else
				return true;
		}

		///
		/// <summary>Execute requester.</summary>
		///
		/// <param name="intent">				Intent XML stream to process. </param>
		/// <param name="mapInfo">				Map Information. </param>
		/// <param name="cueId">				Cue Id. </param>
		public void Execute( string intent, string mapInfo, string cueId )
		{
			try
			{
				SetStitchingType();
				// Must run before the loop because it fills sequences; a null or empty intent
				// leaves them empty.
				Count(intent);
				StringDictionary fileMapping = ImageMapFile.ImageMap(mapInfo);
				foreach( string panId in sequences)
				{
					ExecuteStitching(intent, panId, fileMapping);
				}
			}
			catch(Exception e)
			{				
				// A user cancel in the HP path is raised as an exception with this exact message,
				// to stop all the remaining panoramas at once.
				if (e.Message == "CANCEL_ALL")
				{
					HP.Utilities.Log.Append("Pano", "User cancelled stitching");
					// A cancel or any other exception counts every panorama as failed, including
					// ones that had already stitched.
					failures = sequences.Count;
					return;
				}
				HPQUTILLib.ISystem ourSystem = new HPQUTILLib.SystemClass();
				MessageBox.Show(ourSystem.GetLocalString(IDS_PANO_EXCEPTION)+e.Message, ourSystem.GetLocalString(IDS_TITLE));
				failures = sequences.Count;
			}
		}

		///
		/// <summary>Configure requester.</summary>
		///
		/// <param name="device">				Device XML intent. </param>
		public void Configure( string device )
		{
		}

		/// <summary>
		/// Count the number of requests contained in a request string.
		/// </summary>
		/// <param name="intent">intent xml string</param>
		/// <returns>number of stitchings</returns>
		public int Count(string intent)
		{
			sequences = new ArrayList();
			if (intent == null || intent == "")
				return 0;
				
			// use an xml doc to go straight to the panoramas
			XmlDocument intentDoc = new XmlDocument();
			// Stops the parser from resolving external DTDs or entities while it loads the intent.
			intentDoc.XmlResolver = null;
			intentDoc.LoadXml(intent);
			string xmlQuery = "/intents/file/intent/panorama/panid";

			foreach(XmlNode n in intentDoc.SelectNodes(xmlQuery))
			{				
				string panid = n.InnerXml;
				// Several files share one panid, so duplicates are dropped; three images of one
				// panorama plus two of another give Count = 2.
				if (-1 == sequences.IndexOf(panid))
					sequences.Add(panid);
			}
			
			return sequences.Count;
		}

		/// <summary>
		/// Execute the request XML string.
		/// </summary>
		/// <param name="intent">Request XML</param>
		/// <param name="mapFile">Transfer map file</param>
		/// <param name="cueId">Cue ID</param>
		/// <returns>number of failures</returns>
		public int SExecute(string intent, string mapFile, string cueId)
		{
			Execute(intent, mapFile, cueId);
			return failures;
		}
		
		/// <summary>
		/// Execute the stitching intent
		/// </summary>
		/// <param name="intent">Intent XML</param>
		private void ExecuteStitching(string intent, string panId, StringDictionary fileMapping)
		{
			if (StitchType == TStitchingType.STITCH_ARCSOFT)
			{
				Log.Append("Pano", "Using Arcsoft to stitch panos");
				ExecuteArcsoftStitching(intent, panId, fileMapping);
			}
			else if (StitchType == TStitchingType.STITCH_HP)
			{
				Log.Append("Pano", "Using HP to stitch panos");
				ExecuteHPStitching(intent, panId, fileMapping);
			}
			else	// no stitching yet
			{
				Log.Append("Pano", "no stitching software available");
				// Every sequence is marked failed before the throw; the catch in Execute then sets
				// the same count again.
				failures = sequences.Count;
				HPQUTILLib.ISystem ourSystem = new HPQUTILLib.SystemClass();
				throw(new Exception(ourSystem.GetLocalString(IDS_NO_STITCHING_SW)));
			}
		}

		/// <summary>
		/// Do the (Arcsoft) stitching from intent via XML
		/// </summary>
		/// <param name="intent">Intent XML</param>
		private void ExecuteArcsoftStitching(string intent, string panId, StringDictionary fileMapping)
		{
			// load doc from picture front
			XmlDocument intentDoc = new XmlDocument();
			intentDoc.XmlResolver = null;
			intentDoc.LoadXml(intent);

			ArrayList localPaths = new ArrayList();

			// find number of images
			string xPath = "/intents/file/intent/panorama[panid='"+panId+"']/layout";
			XmlNode layout = intentDoc.SelectSingleNode(xPath);
			// Throws a NullReferenceException if no layout exists for this panid or if the type or
			// width attribute is missing; Execute catches it.
			string xmlPanType = layout.Attributes["type"].Value;
			int width = Convert.ToInt32(layout.Attributes["width"].Value);

			// for each pic image, build an image path 
			for(int i=0;i<width;i++)
			{
				// Placements are matched as "column,0" text, so only the first row is looked up; a
				// width of 3 needs "0,0", "1,0" and "2,0".
				string curPos = Convert.ToString(i) + ",0";
				string xPath2 = "/intents/file[intent/panorama/panid='"+panId+"']" +
						"[intent/panorama/placement='" + curPos + "']";
				
				XmlNode n = intentDoc.SelectSingleNode(xPath2);
				if (n == null)
				{
					HPQUTILLib.ISystem ourSystem = new HPQUTILLib.SystemClass();
					MessageBox.Show(ourSystem.GetLocalString(IDS_XML_PROBLEM), ourSystem.GetLocalString(IDS_TITLE));
					failures = failures + 1;
					return;
				}
				string dataAttribute = n.Attributes["path"].Value;
				// The intent holds a source path, and only its file name is used as the key into
				// the transfer map; an unmapped name adds null.
				localPaths.Add(fileMapping[Path.GetFileName(dataAttribute)]);  
			}

			// now put it together
			bool usingCommandLine = false;
			if(!usingCommandLine)
			{				
				string picFile = CreateArcsoftStitchingXml( localPaths);
				// The output is remembered only when the program stitched it.
				if (ExecutePanoApp(panXmlFile) == 0)
				{
					MpvWriter.RememberFile(picFile);
				}
				else
				{
					failures = failures + 1;
				}
			}
			else
			{
				ExecutePanoApp(ArgumentString(localPaths));
			}

		}
		
		private void ExecuteHPStitching(string intent, string panId, StringDictionary fileMapping)
		{
			// load doc from picture front
			XmlDocument intentDoc = new XmlDocument();
			intentDoc.XmlResolver = null;
			intentDoc.LoadXml(intent);

			ArrayList localPaths = new ArrayList();

			// find number of images
			string xPath = "/intents/file/intent/panorama[panid='"+panId+"']/layout";
			XmlNode layout = intentDoc.SelectSingleNode(xPath);
			string xmlPanType = layout.Attributes["type"].Value;
			int width = Convert.ToInt32(layout.Attributes["width"].Value);
			int height = Convert.ToInt32(layout.Attributes["height"].Value);
			
			// for each pic image, build an image path 
			intentDoc.LoadXml(intent);
			xPath = "/intents/file[intent/panorama/panid='"+panId+"']";
			// Only single-row panoramas are accepted here; a height above 1 counts as one failure
			// and no job file is written.
			if (height > 1)
			{
				ISystem ourSystem = new SystemClass();
				MessageBox.Show(ourSystem.GetLocalString(IDS_XML_PROBLEM), ourSystem.GetLocalString(IDS_TITLE));
				failures = failures + 1;
				return;
			}
			for(int i=0; i<width; i++)
			{
				string curPos = Convert.ToString(i) + ",0";
				string xPath2 = "/intents/file[intent/panorama/panid='"+panId+"']" +
					"[intent/panorama/placement='" + curPos + "']";
				
				XmlNode n = intentDoc.SelectSingleNode(xPath2);


				if (n == null)
				{
					ISystem ourSystem = new SystemClass();
					MessageBox.Show(ourSystem.GetLocalString(IDS_XML_PROBLEM), ourSystem.GetLocalString(IDS_TITLE));
					failures = failures + 1;
					return;
				}
				string dataAttribute = n.Attributes["path"].Value;
				localPaths.Add(fileMapping[Path.GetFileName(dataAttribute)]);  
			}

			string picFile = CreateHPStitchingXml(panId, localPaths, width);
			int rc;
			// An empty string means CreateHPStitchingXml failed and has already shown a message,
			// so the program is not started.
			if ("" == picFile)
			{
				System.Diagnostics.Trace.WriteLine("Image Transfer: Bad thing happened creating the xml");
				rc = -1;
 			}
			else
			{
				// The job file path is quoted because the temp folder can contain spaces.
				rc = ExecutePanoApp("\"" + panXmlFile + "\"");
			}

			Log.Append("Pano", "HP stitching return code = " + rc.ToString());
			if (rc == 0)	// success
			{
				MpvWriter.RememberFile(picFile);
			}
			else
			{
				System.Diagnostics.Trace.WriteLine("Image Transfer: Panorama Stitch returned code " + 
					Convert.ToString(rc) + " on panorama #" + panId);
				if (2 == rc)	// no input images 
				{
					failures = failures + 1;
				}
				else if (11 == rc)	// user cancelled
				{
					// Unwinds out of the loop in Execute, so the panoramas still waiting are
					// skipped.
					throw(new Exception("CANCEL_ALL"));
				}
				else if (10 == rc)	// cancel from PSA
				{
					// partial stitch
					MpvWriter.RememberFile(picFile);
				}
				else if (5 == rc || 7 == rc || 8 == rc)	// couldn't stitch certain number of images
				{
					ISystem ourSystem = new SystemClass();
					MessageBox.Show(ourSystem.GetLocalString(IDS_PANO_PSA_FAIL), ourSystem.GetLocalString(IDS_TITLE));
					failures = failures + 1;
				}
				else	// unknown failure
				{
					failures = failures + 1;
				}
			}
		}

		
		private void SetStitchingType()
		{
			// check HP first
			// HP stitching is checked first, so it is chosen when both programs are registered.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(HpBaseKey);

			if (key != null)
			{
				key.Close();
				StitchType = TStitchingType.STITCH_HP;
				return;
			}
			Log.Append("Pano", @"Didn't find the key for HP stitching in the registry:" +
				@"SOFTWARE\MellaDor\DigitalImaging\Panorama Stitching\XML_Import");

			key = Registry.LocalMachine.OpenSubKey(PMKKey);

			if (key != null)
			{
				key.Close();
				StitchType = TStitchingType.STITCH_ARCSOFT;
				return;
			}
			Log.Append("Pano", @"Didn't find the key for Arcsoft stitching in the registry:" +
				@"SOFTWARE\ArcSoft\Panorama Maker\XML_Import");
			
			StitchType = TStitchingType.NO_STITCH;
		}

		/////////////////////////////////////////////////////////////////////////
		// private functions
		////
		// build argument string
		private string ArgumentString(System.Collections.ArrayList i)
		{
			System.Text.StringBuilder argumentString = new System.Text.StringBuilder();
			string[] arrayImages = (string[])i.ToArray(typeof(string));

			foreach (string image in arrayImages)
			{
				argumentString.Append('"' + image + "\" ");
			}
			return argumentString.ToString();
		}

		// execute app
		private int ExecutePanoApp(string arguments)
		{
			// get complete path to stitching software
			string programName = LookupApplication();

			// for vs.net app debugging - show arguments
			bool showArguments = false;
			if (showArguments)
				MessageBox.Show("Debug: Launching '" + programName + " " + arguments + "'");
			
			Process proc;
			if (StitchType == TStitchingType.STITCH_HP)
			{
				// The working folder is the part before the last backslash.
				int i = programName.LastIndexOf(@"\");
				string path = programName.Substring(0,i);
				ProcessStartInfo ps = new ProcessStartInfo();
				ps.FileName = programName;
				ps.Arguments = arguments;
				ps.WorkingDirectory = path;

				Trace.WriteLine("Image Transfer: Calling Process.Start(" + programName + "," + arguments + ")");
				proc = Process.Start(ps);
			}			
			else
			{
				proc = Process.Start(programName, arguments);
			}

			// start timer form
			Form timer = new TimerWnd();
			timer.Show();

			// wait 2 minutes to display program
            if (Type.GetType("Mono.Runtime") == null && !proc.WaitForInputIdle(120000) )
			{
				proc.Kill();
			}
			timer.Close();

			// Blocks until the stitching program exits, because its exit code decides success or
			// failure.
			proc.WaitForExit();

			Trace.WriteLine("Image Transfer: returned from PSA with code " + proc.ExitCode.ToString());

			return proc.ExitCode;
		}

		// Arcsoft stitching
		// panorama xml format
		private string CreateArcsoftStitchingXml(ArrayList photos)
		{
			// load skeleton - we'll fill in the blanks later..
			doc.LoadXml( xmlArcsoftBase );

			// save to source folder
			string saveFolder =
                Path.GetDirectoryName((string)photos[photos.Count-1]); 
			// always save with PID
			string saveFile = 
				Path.GetFileNameWithoutExtension((string)photos[photos.Count-1]);	// just as good as PID?
				saveFile += "-P.jpg";

			// more params
			XmlNode node = doc.SelectSingleNode( "printlist/parameters" );
			NewNode(node,"registration", xmlRegistration);
			NewNode(node,"welcome", xmlWelcome);
			NewNode(node,"selection", xmlSelection);
			NewNode(node,"layout", string.Format( xmlLayout, photos.Count));
			NewNode(node,"confirm", xmlConfirm);
			// The folder and file names are escaped, so characters such as & in a path stay text.
			NewNode(node,"save", string.Format(xmlSave, System.Security.SecurityElement.Escape(saveFolder),
				System.Security.SecurityElement.Escape(saveFile)));

			// add pic images
			node = doc.SelectSingleNode( "printlist/files" );
		
			// return string[] from the ArrayList
			string[] photosArray = (string[])photos.ToArray(typeof(string));
			// add all BaseImages into xml string
			foreach (string file in photosArray)
			{
				NewTextNode( node, "file", file );
			}            

			// write file out
			XmlTextWriter writer = new XmlTextWriter( panXmlFile, null );
			doc.Save(writer);
			writer.Close();
			return saveFolder + @"\" + saveFile;
		}
		
		/// <summary>
		/// Write HP stitching xml file
		/// </summary>
		/// <param name="panId">identifier for the panorama</param>
		/// <param name="photos">images to stitch</param>
		/// <param name="width">number of images</param>
		/// <returns>file pathname</returns>
		private string CreateHPStitchingXml(string panId, ArrayList photos, int width)
		{
			// load skeleton - we'll fill in the blanks later..
			doc.LoadXml( xmlHPBase );

			// save to source, as per design doc
			string photoID = (string)photos[photos.Count-1];
			string saveFolder = Path.GetDirectoryName(photoID);
			string picFilename = "";
			if (!Directory.Exists(saveFolder))
			{
				Directory.CreateDirectory(saveFolder);
			}
			string saveFile = Path.GetFileNameWithoutExtension(photoID) + "-P.jpg";

			// if file exists then append a number after filename
			// to enable multiple stitches to be performed
			const int searchCount = 10;
			int i = 0;
			// Tries name-P.jpg, then name-P1.jpg and on up to name-P10.jpg; if all of them exist,
			// the last one is used and gets overwritten.
			while(File.Exists(saveFolder + @"\" + saveFile) && i < searchCount)
			{
				i++;
				saveFile = Path.GetFileNameWithoutExtension(photoID) + @"-P" + System.Convert.ToString(i) + ".jpg";		//eg "name-P1.jpg"
			}

			XmlNode parametersNode = doc.SelectSingleNode("PanoramaDefinition/parameters");
			try
			{
				NewNode(parametersNode,"layout", 
					string.Format( xmlHpLayout, width));

				XmlNode saveNode = doc.CreateElement("save");
				parametersNode.AppendChild(saveNode);
				// The folder and file names are written as text, not markup, so characters such as
				// & in a path are escaped.
				NewTextNode(saveNode, "outputfolder", saveFolder);
				NewTextNode(saveNode, "outputfile",saveFile);
				NewNode(saveNode, "outputfiletype","JPG");
				NewNode(saveNode, "jpgquality","90");

				// add pic images
				XmlNode filesNode = doc.SelectSingleNode( "PanoramaDefinition/files" );
				NewNode(filesNode, "inputfiletype","JPG");

				// return string[] from the ArrayList
				string[] photosArray = (string[])photos.ToArray(typeof(string));

				// add all BaseImages into xml string
				foreach (string file in photosArray)
				{
					NewTextNode( filesNode, "file", file );
				}

				// write file out
				picFilename = saveFolder + @"\" + saveFile;
				XmlTextWriter writer = new XmlTextWriter( panXmlFile, null );
				doc.Save(writer);
				writer.Close();
			}
			catch
			{
				ISystem ourSystem = new SystemClass();
				MessageBox.Show(ourSystem.GetLocalString(IDS_PANO_RESTITCH), ourSystem.GetLocalString(IDS_TITLE));
				return "";
			}
			return picFilename;
		}

		private void NewNode( XmlNode parent, string element, string s )
		{
			XmlNode child = doc.CreateElement(element);
			// The value is parsed as XML markup, so it must be well-formed; a file path containing
			// & or < makes it throw.
			child.InnerXml = s;
			parent.AppendChild(child);
		}

		private void NewTextNode( XmlNode parent, string element, string s )
		{
			XmlNode child = doc.CreateElement(element);
			child.InnerText = s;
			parent.AppendChild(child);
		}


		// lookup app path from registry
		private string LookupApplication()
		{
			string baseKey;
			double minVersion;
			if (StitchType == TStitchingType.STITCH_ARCSOFT)
			{
				baseKey = PMKKey;
				minVersion = 2.0;
			}
			else if (StitchType == TStitchingType.STITCH_HP)
			{
				baseKey = HpBaseKey;
				minVersion = 1.0;
			}
			else	// no stitching software
			{
				failures = sequences.Count;
				ISystem ourSystem = new SystemClass();
				throw(new Exception(ourSystem.GetLocalString(IDS_NO_STITCHING_SW)));
			}

			RegistryKey key = Registry.LocalMachine.OpenSubKey(baseKey);

			if(key == null)
			{
				ISystem ourSystem = new SystemClass();
				throw(new Exception(ourSystem.GetLocalString(IDS_PANO_REG_ERR)));
			}
			
			// open version
			string xmlVersion = (string)key.GetValue(versionKey);
			if (xmlVersion==null)
			{
				key.Close();
				ISystem ourSystem = new SystemClass();
				throw(new Exception(ourSystem.GetLocalString(IDS_PANO_REG_ERR)));
			}
			else
			{
				System.Globalization.NumberFormatInfo myNumberFormatter = new System.Globalization.NumberFormatInfo();
				// Only the currency separator is set; Double.Parse reads NumberDecimalSeparator,
				// which in a new NumberFormatInfo is already ".", so parsing does not depend on
				// the user's culture.
				myNumberFormatter.CurrencyDecimalSeparator = ".";

				double xmlRegVersion = Double.Parse(xmlVersion, myNumberFormatter);
				if (xmlRegVersion < minVersion)
				{
					key.Close();
					ISystem ourSystem = new SystemClass();
					throw(new Exception(ourSystem.GetLocalString(IDS_PANO_REG_ERR)));
				}
			}

			string xmlApp = (string) key.GetValue(appPathKey);

			if (StitchType == TStitchingType.STITCH_HP)
			{
				string xmlAppPath = (string) key.GetValue("AppFolder");
				// The HP entry keeps its folder and executable name as separate values, so
				// AppFolder must end with a separator.
				xmlApp = xmlAppPath + xmlApp;
			}
			key.Close();
			if(xmlApp==null)
			{
				ISystem ourSystem = new SystemClass();
				throw(new Exception(ourSystem.GetLocalString(IDS_PANO_REG_ERR)));
			}


			// A registry entry left behind after uninstalling still fails here, with the same
			// message as having no stitching program at all.
			if (!File.Exists(xmlApp))
			{
				failures = sequences.Count;
				ISystem ourSystem = new SystemClass();
				throw(new Exception(ourSystem.GetLocalString(IDS_NO_STITCHING_SW)));
			}

			return xmlApp;
		}

		/// <summary>
		/// Stitches every subfolder of inputDir as one panorama, using its .JPG files sorted by
		/// name and writing the output to outputDir.
		/// </summary>
		public void TestHPStitching(string inputDir, string outputDir, bool AutoExpos)
		{			
			SetStitchingType();
			ArrayList localPaths = new ArrayList();
			string [] subDir = Directory.GetDirectories(inputDir);
			int count = subDir.GetLength(0);
			if (count == 0)
			{
				MessageBox.Show("No panoramas in " + inputDir);
				return;
			}

			for (int i = 0; i < count; i++)
			{
				localPaths.Clear();
				string [] localFiles = Directory.GetFiles(subDir[i], "*.JPG");
				if (localFiles.GetLength(0) == 0)
				{
					MessageBox.Show("No pano images in " + subDir[i]);
				}
				else
				{
					string [] localSubDir = Directory.GetDirectories(subDir[i]);
					if (localSubDir.GetLength(0) > 0)
					{
						MessageBox.Show("Too many directory levels in " + subDir[i]);
					}
					int width = localFiles.GetLength(0);
					string panid = Convert.ToString(i);
					for (int j = 0; j < localFiles.GetLength(0); j++)
					{
						localPaths.Add(localFiles[j]);
					}
					// The sort is an ordinal comparison, so img10.jpg comes before img2.jpg.
					localPaths.Sort();
					string picFile = CreateHPStitchingXml(panid, localPaths, width);
					// temporary xml file
					string tempFile = Path.GetTempPath() + "TestPano.XML";
					// change the params as specified
					XmlDocument mydoc = new XmlDocument();
					// Re-reads the job file CreateHPStitchingXml has just written, so that one run
					// can override settings without changing the normal path.
					mydoc.Load(panXmlFile);
					if (AutoExpos)
					{
						XmlNode expSet = mydoc.SelectSingleNode("PanoramaDefinition/parameters/layout/exposureadj");
						expSet.InnerText="true";
					}
					XmlNode outDir =  
						mydoc.SelectSingleNode("PanoramaDefinition/parameters/save/outputfolder");
					outDir.InnerText = outputDir;

					XmlTextWriter writer = new XmlTextWriter( tempFile, null );
					mydoc.Save(writer);
					writer.Close();
					try
					{
						int rc = ExecutePanoApp("\"" + tempFile + "\"");
						if (rc != 0)
						{
							MessageBox.Show("Panorama Stitch returned code " + 
								Convert.ToString(rc) + " on panorama #" + panid);
						}
					}
					catch(Exception e)
					{
						MessageBox.Show("Error trying to stitch panorama into" + 
										picFile + ": " + e.Message);
						// The first exception stops the remaining folders, but a non-zero exit
						// code only shows a message.
						break;
					}
				}
			}
		}
	}
}
