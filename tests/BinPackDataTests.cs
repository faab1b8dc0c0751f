/*
 * Checks three things about BinPackData. A layout survives an XmlSerializer round trip, and ==
 * compares the two layouts by content. ToString names standard and custom sizes with their
 * quantities. Unit values standardize to hundredths of an inch.
 */
using System.Drawing;
using System.IO;
using System.Xml.Serialization;
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class BinPackDataTests
	{
		/// <summary>
		/// One photo has two standard 4x6 prints and one has a single custom 5 x 7 cm size, with an
		/// eighth-inch white border.
		/// </summary>
		private static BinPackData Layout()
		{
			BinPackData data = new BinPackData();
			data.WhiteBorder = new OneDimUnits(0.125f, UnitEnum.Inches);
			Photo standard = new Photo();
			standard.Path = "/photos/IMG_1.JPG";
			PhotoSize size = new PhotoSize();
			size.StandardSize = PhotoSizeEnum.in4x6;
			size.Quantity = 2;
			standard.PhotoSizeList.Add(size);
			Photo custom = new Photo();
			custom.Path = "/photos/IMG_2.JPG";
			size = new PhotoSize();
			size.StandardSize = PhotoSizeEnum.Custom;
			size.CustomSize = new TwoDimUnits(5, 7, UnitEnum.Centimeters);
			size.Quantity = 1;
			custom.PhotoSizeList.Add(size);
			data.PhotoList.Add(standard);
			data.PhotoList.Add(custom);
			return data;
		}

		[Fact]
		public void ALayoutRoundTripsThroughXmlAndNamesItsSizes()
		{
			BinPackData data = Layout();
			XmlSerializer serializer = new XmlSerializer(typeof(BinPackData));
			StringWriter writer = new StringWriter();
			serializer.Serialize(writer, data);
			BinPackData read = (BinPackData) serializer.Deserialize(new StringReader(writer.ToString()));

			Assert.True(read == data);
			string text = read.ToString();
			Assert.Contains("[2] 4 x 6 in", text);
			Assert.Contains("[1] Custom 5 x 7 Centimeters", text);
			Assert.Contains("WhiteBorder: 0.125 Inches", text);

			// Changing one nested quantity must make the layouts unequal, so == looks into each
			// photo's size list.
			read.PhotoList[0].PhotoSizeList[0].Quantity = 3;
			Assert.False(read == data);
		}

		[Fact]
		public void StandardizeGivesHundredthsOfAnInchRoundedOnce()
		{
			Assert.Equal(new Size(400, 600), new TwoDimUnits(6, 4, UnitEnum.Inches).Standardize());
			// 89 mm is 3.504 in and 127 mm is 5.0 in, giving 350 and 500; for 6 x 4 inches the
			// expected Size puts 400 first.
			Assert.Equal(new Size(350, 500), new TwoDimUnits(89, 127, UnitEnum.Millimeters).Standardize());
			Assert.Equal(325, new OneDimUnits(3.25f, UnitEnum.Inches).Standardize());
			// 10 cm is 3.937 in, so 394, and 10 mm is 0.3937 in, so 39: the converted value is
			// rounded once.
			Assert.Equal(394, new OneDimUnits(10, UnitEnum.Centimeters).Standardize());
			Assert.Equal(39, new OneDimUnits(10, UnitEnum.Millimeters).Standardize());
		}
	}
}
