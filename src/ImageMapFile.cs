namespace VeltaTro
{
	using System.Xml;
	using System.Collections.Specialized;

	/// <summary>
	/// Maps each camera file name to the path it was imported to on the PC.
	/// </summary>
	public class ImageMapFile
	{
		private static StringDictionary map = null;
		private static string mapXml = null;

		// ImageMap - Retrieve an myphoto file path based on a camera photo file name from
		//		the map file provided by VPS
		public static StringDictionary ImageMap(string xmlString)
		{
			// This cache is process-wide, and holds the map of the last xmlString that parsed.
			if (map != null && xmlString == mapXml)
			{
				return map;  // already cached this map
			}

			// Load Xml doc so we can find all it's nodes
			// Save it into a map of keys. Key is camera photo file name. Value is my photo file path
			StringDictionary newMap = new StringDictionary();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml (xmlString);
			foreach (XmlNode node in doc.SelectNodes("fileInfo/file"))
			{
				// A file element missing camerapath or pcpath throws a NullReferenceException
				// here.
				string camFilePath = node.SelectSingleNode ("camerapath").InnerText;
				string pcFilePath = node.SelectSingleNode ("pcpath").InnerText;
				string camFileName = System.IO.Path.GetFileName(camFilePath);
				// When file names repeat across camera folders, the first entry wins.
				if (!newMap.ContainsKey(camFileName))
				{
					newMap.Add(camFileName, pcFilePath);
				}
			}
			map = newMap;
			mapXml = xmlString;

			//return the map in a StringDictionary
			return map;
		}
	}
}
