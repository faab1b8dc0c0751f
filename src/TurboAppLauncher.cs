/*
 * Stages launch files in a turboapps folder under the current directory and later starts each of
 * them with Process.Start. The constructor empties that folder first. AddIntent rewrites label.trb
 * from the given XML, adding a blade that names label.txt, and appends one file path to label.txt.
 * As a result, repeated labels keep the latest XML but accumulate files. Execute starts every .trb
 * file found.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;

using HP.Utilities;


namespace VeltaTro
{
	public class TurboAppLauncher
	{
		#region PUBLIC METHODS
		public TurboAppLauncher()
		{
			// Resolved against the current directory like TempFileName; GetFiles throws if the
			// folder does not exist yet.
			string[] files = Directory.GetFiles("turboapps");
			foreach (string f in files)
			{
				File.Delete(f);
			}
		}

		public void AddIntent(string label, string turboAppXml, 
								string file)
		{
			WriteTurboAppFile(label, turboAppXml);
			AppendToFileList(label, file);
		}

		public void Execute()
		{
			string[] files = Directory.GetFiles("turboapps", "*.trb");
			foreach (string f in files)
			{
				ExecuteTurboApp(f);
			}
		}
		#endregion PUBLIC METHODS



		#region PRIVATE METHODS
		private void ExecuteTurboApp(string turboAppName)
		{
			string tempFile = TempFileName(Path.GetFileName(turboAppName));
			Process.Start(tempFile);
		}

		private void WriteTurboAppFile(string label, string turboAppXml)
		{
			Directory.CreateDirectory(TempFileName(""));
			string turboAppName = TempFileName(label + ".trb");

			string filelist = 
				"<blade><OpenFileList><fileName>" +
				System.Security.SecurityElement.Escape(FileListName(label)) +
				"</fileName></OpenFileList></blade>";

			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(turboAppXml);
			XmlNode blades = xmldoc.DocumentElement.SelectSingleNode("blades");
			// turboAppXml needs a root with a direct blades child; the file-list blade goes in
			// front of its existing blades.
			blades.InnerXml = filelist + blades.InnerXml;

			xmldoc.Save(turboAppName);
		}

		private void AppendToFileList(string label, string file)
		{
			ArrayList files = ReadFileList(label);
			files.Add(file);
			WriteFileList(label, files);
		}

		private ArrayList ReadFileList(string label)
		{
			ArrayList result = new ArrayList();
			// A label without a list yields an empty one, so its first file starts a new list.
			if( !File.Exists( FileListName(label) ) )
				return result;

			StreamReader reader = new StreamReader( FileListName(label) );
			while(reader.Peek() != -1)
				result.Add(reader.ReadLine());
			reader.Close();
			return result;
		}

		private void WriteFileList(string label, ArrayList files)
		{
			StreamWriter writer = new StreamWriter( FileListName(label) );
			foreach (String file in files)
				writer.WriteLine( file );
			writer.Close();
		}

		private string FileListName(string label)
		{
			return TempFileName(label + ".txt");
		}

		private string TempFileName(string file)
		{
			return Directory.GetCurrentDirectory()+@"\turboapps\" + file;
		}

		#endregion PRIVATE METHODS

	}
}
