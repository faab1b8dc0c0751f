/*
 * Builds an XML manifest of still images in five prefixed namespaces and saves it to a file. Each
 * CreateXmlFile call makes a new document, registers the prefixes for XPath, builds a skeleton
 * holding an album and an asset list, then adds per image one album reference and asset entries
 * linked by ids such as ID0. imageNumber is never reset, so repeated calls on one instance keep
 * counting. The static additionalFiles list gathers paths through RememberFile for all instances
 * and is handed out as is by GetPanoFiles.
 */
using System;
using System.Collections;
using System.Xml;

namespace VeltaTro
{
	public class MpvWriter
	{
		public MpvWriter()
		{
		}

		public static void RememberFile(string filePath)
		{
			additionalFiles.Add(filePath);
		}

		public static ArrayList GetPanoFiles()
		{
			// Returns the shared list itself, so a caller that changes it changes what every later
			// call sees.
			return additionalFiles;
		}

		/// <summary>
		/// Appends every remembered file to the caller's list, then sorts it so ids follow sort
		/// order: for b.jpg and a.jpg on a fresh instance, a.jpg gets ID0 and b.jpg ID1. With no
		/// files at all it returns false and saves nothing.
		/// </summary>
		public bool CreateXmlFile(string fileName, string title, ArrayList files)
		{
			doc = new System.Xml.XmlDocument();
			PopulateNameTable();
			AddMpvCoreXml(title);

			// Just add in the files
			albumList = (System.Xml.XmlElement)doc.SelectSingleNode(xpathAlbum, nameMgr);
			assetList = (System.Xml.XmlElement)doc.SelectSingleNode(xpathAssets, nameMgr);

			// Add any files we have been asked to put in the pano
			foreach (string fn in additionalFiles.ToArray())
			{
				files.Add(fn);
			}

			// See if there are any pics to make a pano with
			if (files.Count <= 0)
			{
				return false;
			}

			files.Sort();
			foreach(string f in files.ToArray())
			{
				AddFile(f);
			}

			// save it
			XmlTextWriter xtw = new XmlTextWriter(fileName,null);
			doc.Save(xtw);
			xtw.Close();
			return true;
		}

		/// <summary>
		/// screen and thumbnails are read in step with files, so each needs at least files.Count
		/// entries or indexing throws; remembered files are not added and files stays unsorted.
		/// </summary>
		public bool CreateXmlFile(string fileName, string title, ArrayList files, ArrayList screen, ArrayList thumbnails)
		{
			if (files.Count <= 0)
			{
				return false;
			}

			doc = new System.Xml.XmlDocument();
			PopulateNameTable();
			AddMpvCoreXml(title);

			// Just add in the files
			albumList = (System.Xml.XmlElement)doc.SelectSingleNode(xpathAlbum, nameMgr);
			assetList = (System.Xml.XmlElement)doc.SelectSingleNode(xpathAssets, nameMgr);
			int i=0;
			foreach(string f in files.ToArray())
			{
				AddFileWithThumbnail(f,(string)screen[i],(string)thumbnails[i]);
				i++;
			}

			// save it
			XmlTextWriter xtw = new XmlTextWriter(fileName,null);
			doc.Save(xtw);
			xtw.Close();
			return true;
		}

		private void AddFileWithThumbnail(string fileName, string screen, string thumbnail)
		{
			// Each image gets three ids. For image 3 these are ID3 for the original, ID3_1 for the
			// screen copy and ID3_0 for the thumbnail.
			string id = "ID"+(imageNumber++);
			string idS = id+"_1";
			string idt = id+"_0";
			AddToAlbum(id);
			// The screen and thumbnail stills are appended before the original, so the asset list
			// holds ID3_1, ID3_0, then ID3, which carries both renditions.
			AddAsset(screen, idS);
			AddAsset(thumbnail, idt);
			XmlElement assetElement =AddAsset(fileName, id);
			AddRendition(assetElement,"screen",idS);
			AddRendition(assetElement,"thumbnail",idt);
		}

		private void AddRendition(XmlElement parent, string type, string refId)
		{
			XmlElement renditionElement = AddElement(parent, "mpv:Rendition");
			renditionElement.SetAttribute("renditionUsage", strUrlMpv, type);
			XmlElement stillElement = AddElement(renditionElement, "mpv:StillRef");
			stillElement.SetAttribute("idRef", strUrlMpv, refId);
		}

		private void AddFile(string fileName)
		{
			string name_num = (imageNumber++).ToString();
			AddToAlbum("ID"+name_num);
			AddAsset(fileName, "ID"+name_num);
		}

		private void AddToAlbum(string refId)
		{
			XmlElement stillRef = AddElement(albumList, "mpv:StillRef");
			stillRef.SetAttribute("idRef", strUrlMpv, refId);
		}

		/// <summary>
		/// Returns the Still element so AddFileWithThumbnail can nest renditions inside it.
		/// </summary>
		private XmlElement AddAsset(string fileName, string refId)
		{
			XmlElement still = AddElement(assetList, "mpv:Still");
			still.SetAttribute("id", strUrlMpv, refId);
			XmlElement lastUrlElement = AddElement(still, "mpv:LastURL");
			lastUrlElement.InnerText = fileName;
			return still;
		}

		/// <summary>
		/// Must run after doc is created, since the manager is built on doc.NameTable; the XPath
		/// constants resolve their prefixes through it.
		/// </summary>
		private void PopulateNameTable()
		{
			nameMgr = new XmlNamespaceManager(doc.NameTable);
			nameMgr.AddNamespace("file", nameSpaceUri("file"));
			nameMgr.AddNamespace("mpv", nameSpaceUri("mpv"));
			nameMgr.AddNamespace("mpvp", nameSpaceUri("mpvp"));
			nameMgr.AddNamespace("nmf", nameSpaceUri("nmf"));
			nameMgr.AddNamespace("dc", nameSpaceUri("dc"));
		}
		

		/// <summary>
		/// xpathAlbum and xpathAssets depend on this layout, with AssetList directly under Manifest
		/// and Foreground under Album, so renaming either here needs a matching change there.
		/// </summary>
		private void AddMpvCoreXml(string title)
		{
			XmlNode fileManifest = AddElement(doc, "file:Manifest");
			XmlNode nmfMetaData = AddElement(fileManifest, "nmf:Metadata");
			XmlNode fileProperties = AddElement(nmfMetaData, "file:ManifestProperties");
			XmlNode fileProfiles = AddElement(fileProperties, "file:ProfileBag");

			XmlNode coreMpvProfile = AddElement(fileProfiles, "file:Profile");
			coreMpvProfile.InnerXml = strUrlMpv;

			XmlNode mpvpProfile = AddElement(fileProfiles, "file:Profile");
			mpvpProfile.InnerXml = strUrlMpvp;

			XmlNode mpvpAlbum = AddElement(fileManifest, "mpvp:Album");
			XmlNode nmfMetaData2 = AddElement(mpvpAlbum, "nmf:Metadata");
			XmlNode DCProperties = AddElement(nmfMetaData2, "dc:Properties");
			XmlNode DCTitle = AddElement(DCProperties, "dc:title");
			DCTitle.InnerText = title;

			AddElement(fileManifest, "mpv:AssetList");
			AddElement(mpvpAlbum, "mpvp:Foreground");
		}
		

		private XmlElement AddElement(XmlNode parent, string elementName)
		{
			// elementName must contain a prefix and a colon, as every call here does; mpv:Still
			// splits into prefix mpv and local name Still, and the prefix picks the namespace.
			string nameSpace = elementName.Substring(0, elementName.IndexOf(":"));
			string objectName = elementName.Substring(elementName.IndexOf(":") + 1);

			XmlElement element = doc.CreateElement(nameSpace, objectName, nameSpaceUri(nameSpace));
			parent.AppendChild(element);

			return element;
		}

		/// <summary>
		/// A prefix not listed maps to an empty namespace string.
		/// </summary>
		private string nameSpaceUri(string nameSpace)
		{
			if (nameSpace == "mpv")
			{
				return strUrlMpv;
			}
			if (nameSpace == "mpvp")
			{
				return strUrlMpvp;
			}
			if (nameSpace == "file")
			{
				return strUrlFile;
			}
			if (nameSpace == "dc")
			{
				return strUrlDc;
			}
			if (nameSpace == "nmf")
			{
				return strUrlNmf;
			}

			// no name space provided
			return "";
		}

		// constants
		private const string strUrlFile = "http://ns.osta.org/manifest/1.0/";
		private const string strUrlMpvp = "http://ns.osta.org/mpv/presentation/1.0/";
		private const string strUrlMpv = "http://ns.osta.org/mpv/1.0/";
		private const string strUrlNmf = "http://ns.osta.org/nmf/1.0/";
		private const string strUrlDc = "http://purl.org/dc/elements/1.1/";
		private const string xpathAlbum = "file:Manifest/mpvp:Album/mpvp:Foreground";
		private const string xpathAssets = "file:Manifest/mpv:AssetList";

		// member variables

		// create an XmlDocument class
		private int imageNumber = 0;
		/// <summary>
		/// Replaced on each CreateXmlFile call; albumList and assetList point into the current doc.
		/// </summary>
		private System.Xml.XmlDocument doc;
		private System.Xml.XmlElement assetList;
		private System.Xml.XmlElement albumList;
		private System.Xml.XmlNamespaceManager nameMgr;

		/// <summary>
		/// Static, so every instance shares it for the life of the process, and no method here
		/// removes entries.
		/// </summary>
		private static ArrayList additionalFiles = new ArrayList();
	}
}
