/*
 * Tests MpvWriter manifests, read back with XPath over the OSTA namespaces. The files are sorted
 * by path, with the remembered panorama outputs merged in. Album references and stills share the
 * ids ID0, ID1 and so on. Screen and thumbnail renditions get stills of their own.
 */
using System.Collections;
using System.IO;
using System.Xml;
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class MpvWriterTests
	{
		private const string Mpv = "http://ns.osta.org/mpv/1.0/";

		[Fact]
		public void AManifestListsTheSortedFilesAndTheRememberedPanoramas()
		{
			// GetPanoFiles is a shared static list, so it is emptied before and after the test to
			// keep other tests' panoramas out.
			MpvWriter.GetPanoFiles().Clear();
			string manifest = Path.GetTempPath() + "album.mpv";
			// With no files and no remembered panoramas, CreateXmlFile returns false.
			Assert.False(new MpvWriter().CreateXmlFile(manifest, "Empty", new ArrayList()));

			MpvWriter.RememberFile("/photos/IMG_0-P.jpg");
			ArrayList files = new ArrayList();
			files.Add("/photos/R&D/IMG_2.JPG");
			files.Add("/photos/IMG_1.JPG");
			// The ampersand and angle brackets in the title and path check that the text is
			// escaped and reads back unchanged.
			Assert.True(new MpvWriter().CreateXmlFile(manifest, "Holiday & <home>", files));
			MpvWriter.GetPanoFiles().Clear();

			XmlDocument doc = new XmlDocument();
			doc.Load(manifest);
			XmlNamespaceManager names = Names(doc);
			Assert.Equal("Holiday & <home>", doc.SelectSingleNode("file:Manifest/mpvp:Album/nmf:Metadata/dc:Properties/dc:title", names).InnerText);
			XmlNodeList album = doc.SelectNodes("file:Manifest/mpvp:Album/mpvp:Foreground/mpv:StillRef", names);
			XmlNodeList stills = doc.SelectNodes("file:Manifest/mpv:AssetList/mpv:Still", names);
			// Ordinal order gives IMG_0-P, then IMG_1, then R&D, because "/photos/I" sorts before
			// "/photos/R"; the remembered file takes part in the sort.
			string[] sorted = new string[] { "/photos/IMG_0-P.jpg", "/photos/IMG_1.JPG", "/photos/R&D/IMG_2.JPG" };
			Assert.Equal(3, stills.Count);
			for (int i = 0; i < 3; i++)
			{
				// Position by position, the album's StillRef idRef must match the Still's id.
				Assert.Equal("ID" + i, ((XmlElement) album[i]).GetAttribute("idRef", Mpv));
				Assert.Equal("ID" + i, ((XmlElement) stills[i]).GetAttribute("id", Mpv));
				Assert.Equal(sorted[i], stills[i].SelectSingleNode("mpv:LastURL", names).InnerText);
			}
		}

		/// <summary>
		/// Registers prefixes for the manifest, MPV, presentation, NMF and Dublin Core namespaces
		/// used in the queries.
		/// </summary>
		private static XmlNamespaceManager Names(XmlDocument doc)
		{
			XmlNamespaceManager names = new XmlNamespaceManager(doc.NameTable);
			names.AddNamespace("file", "http://ns.osta.org/manifest/1.0/");
			names.AddNamespace("mpv", Mpv);
			names.AddNamespace("mpvp", "http://ns.osta.org/mpv/presentation/1.0/");
			names.AddNamespace("nmf", "http://ns.osta.org/nmf/1.0/");
			names.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
			return names;
		}

		[Fact]
		public void ScreenAndThumbnailStillsHaveTheirOwnIds()
		{
			ArrayList files = new ArrayList();
			ArrayList screen = new ArrayList();
			ArrayList thumbnails = new ArrayList();
			// Twelve files push the ids past one digit, so the test looks stills up by id rather
			// than by position.
			for (int i = 0; i < 12; i++)
			{
				files.Add("/photos/IMG_" + i + ".JPG");
				screen.Add("/photos/screen/IMG_" + i + ".JPG");
				thumbnails.Add("/photos/thumb/IMG_" + i + ".JPG");
			}
			string manifest = Path.GetTempPath() + "album-thumbs.mpv";
			Assert.True(new MpvWriter().CreateXmlFile(manifest, "Album", files, screen, thumbnails));

			XmlDocument doc = new XmlDocument();
			doc.Load(manifest);
			XmlNamespaceManager names = Names(doc);
			XmlNodeList stills = doc.SelectNodes("file:Manifest/mpv:AssetList/mpv:Still", names);
			// Each of the 12 files yields three stills: the original, its screen copy and its
			// thumbnail.
			Assert.Equal(36, stills.Count);
			Hashtable byId = new Hashtable();
			foreach (XmlElement still in stills)
			{
				byId.Add(still.GetAttribute("id", Mpv), still);
			}
			XmlNodeList album = doc.SelectNodes("file:Manifest/mpvp:Album/mpvp:Foreground/mpv:StillRef", names);
			Assert.Equal(12, album.Count);
			for (int i = 0; i < 12; i++)
			{
				XmlElement original = (XmlElement) byId[((XmlElement) album[i]).GetAttribute("idRef", Mpv)];
				Assert.Equal(files[i], original.SelectSingleNode("mpv:LastURL", names).InnerText);
				// The first rendition reference points to the screen still and the second to the
				// thumbnail.
				XmlNodeList renditions = original.SelectNodes("mpv:Rendition/mpv:StillRef", names);
				XmlElement screenStill = (XmlElement) byId[((XmlElement) renditions[0]).GetAttribute("idRef", Mpv)];
				XmlElement thumbnailStill = (XmlElement) byId[((XmlElement) renditions[1]).GetAttribute("idRef", Mpv)];
				Assert.Equal(screen[i], screenStill.SelectSingleNode("mpv:LastURL", names).InnerText);
				Assert.Equal(thumbnails[i], thumbnailStill.SelectSingleNode("mpv:LastURL", names).InnerText);
			}
		}
	}
}
