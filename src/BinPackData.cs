/*
 * Holds bin-pack layout settings that XmlSerializer reads and writes: version, originator, plug-in
 * name, a white border and a photo list. A static table, filled once by the static constructor,
 * maps each PhotoSizeEnum value to a display name and a physical size. OneDimUnits and TwoDimUnits
 * store a measure with its unit. Their Standardize methods turn it into whole hundredths of an
 * inch, with TwoDimUnits putting the shorter side first. Equality and hashing combine all five
 * instance properties.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace VeltaTro
{
	[XmlRoot(Namespace="", IsNullable = false)] 
	public class BinPackData 
	{
		/// <summary>
		/// Length of both size tables. Each PhotoSizeEnum value cast to int is an index, so every
		/// value passed to SetPhotoSize must be below this, or the static constructor throws
		/// IndexOutOfRangeException. Twenty-two sizes are registered below.
		/// </summary>
		private const int HOW_MANY_SIZES = 22;	// keep this upTo date!!!

		[field: NonSerialized()] 
		public static readonly TwoDimUnits[] PhotoSizeSize 
			= new TwoDimUnits[HOW_MANY_SIZES];	// TwoDimUnits object

		[field: NonSerialized()] 
		public static readonly string[] PhotoSizeName = new string[HOW_MANY_SIZES];
		
		private string _Version;
		private string _Originator = "unknown";
		private string _PlugInName = "BinPacking.1";
		private OneDimUnits _WhiteBorder;
		private PhotoCollection _PhotoList = new PhotoCollection();

		/// <summary>
		/// Runs once before first use of the type; PhotoSizeName and PhotoSizeSize are filled at
		/// the same index, so a name and its size always come from one call.
		/// </summary>
		static BinPackData()
		{
			SetPhotoSize(PhotoSizeEnum.in2p5x3p25, "2.5 x 3.25 in", 2.5f, 3.25f, UnitEnum.Inches);
			SetPhotoSize(PhotoSizeEnum.in3x4, "3 x 4 in", 3, 4, UnitEnum.Inches);
			SetPhotoSize(PhotoSizeEnum.in3p5x5, "3.5 x 5 in", 3.5f, 5, UnitEnum.Inches);
			SetPhotoSize(PhotoSizeEnum.in4x6, "4 x 6 in", 4, 6, UnitEnum.Inches);
			SetPhotoSize(PhotoSizeEnum.in5x7, "5 x 7 in", 5, 7, UnitEnum.Inches);
			SetPhotoSize(PhotoSizeEnum.in6x8, "6 x 8 in", 6, 8, UnitEnum.Inches);
			SetPhotoSize(PhotoSizeEnum.in8x10, "8 x 10 in", 8, 10, UnitEnum.Inches);
			SetPhotoSize(PhotoSizeEnum.cm6x8, "6 x 8 cm", 6, 8, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.cm7x10, "7 x 10 cm", 7, 10, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.cm9x13, "9 x 13 cm", 9, 13, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.cm10x15, "10 x 15 cm", 10, 15, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.cm13x18, "13 x 18 cm", 13, 18, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.cm15x21, "15 x 21 cm", 15, 21, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.cm18x24, "18 x 24 cm", 18, 24, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.cm20x25, "20 x 25 cm", 20, 25, UnitEnum.Centimeters);
			SetPhotoSize(PhotoSizeEnum.Card, "Card", 54, 86, UnitEnum.Millimeters);
			SetPhotoSize(PhotoSizeEnum.ESize, "E", 83, 117, UnitEnum.Millimeters);
			SetPhotoSize(PhotoSizeEnum.LSize, "L", 89, 127, UnitEnum.Millimeters);
			SetPhotoSize(PhotoSizeEnum.L2Size, "2L", 127, 178, UnitEnum.Millimeters);
			SetPhotoSize(PhotoSizeEnum.Mutsugiri, "Mutsugiri", 203, 254, UnitEnum.Millimeters);
			SetPhotoSize(PhotoSizeEnum.FullPage, "Full page", 8.5f, 11, UnitEnum.Inches);
			// A custom photo takes its size from PhotoSize.CustomSize.
			SetPhotoSize(PhotoSizeEnum.Custom, "Custom", 0, 0, UnitEnum.Inches);
		}

		private static void SetPhotoSize(PhotoSizeEnum size, string name, float width, float height, UnitEnum units)
		{
			PhotoSizeName[(int) size] = name;
			PhotoSizeSize[(int) size] = new TwoDimUnits(width, height, units);
		}

		public BinPackData()
		{
			_Version = "1.1";		// Do NOT set to null - needed for XML serialization
		}

		public string Version
		{
			get 
			{ 
				return _Version;
			}
			set
			{                       // Do NOT set to null - needed for XML serialization
				_Version = value;
			}
		}
		public string Originator
		{
			get 
			{ 
				return _Originator;
			}
			set
			{
				_Originator = value;
			}
		}

		public string HpLayoutPlugInName
		{
			get 
			{ 
				return _PlugInName;
			}
			set
			{
				_PlugInName = value;
			}
		}
	
		public OneDimUnits WhiteBorder
		{
			get 
			{ 
				return _WhiteBorder;
			}
			set
			{
				_WhiteBorder = value;
			}
		}

		/// <summary>
		/// No setter: the collection exists from construction and callers change it in place.
		/// </summary>
		public PhotoCollection PhotoList
		{
			get 
			{ 
				return _PhotoList;
			}
		}

		public override string ToString()
		{
			// Version, Originator and the plug-in name must be non-null here and in GetHashCode,
			// since a method is called on each.
			string data = string.Format("Version: {0}\r\nOriginator: {1}\r\nPlugInName: {2}",
				Version.ToString(),
				Originator.ToString(),
				HpLayoutPlugInName.ToString());
			data += "\r\nWhiteBorder: " + WhiteBorder.ToString();
			data += PhotoList.ToString();
			return data;
		}

		public override bool Equals(object obj)
		{
			// An exact type match is required, so a subclass instance never equals a base instance
			// even when all fields match.
			if (obj == null || GetType() != obj.GetType()) 
				return false;
			// safe because of the GetType() check
			BinPackData photoinfo = (BinPackData) obj; 

			if (Version != photoinfo.Version)
				return false;
			if (Originator != photoinfo.Originator)
				return false;
			if (HpLayoutPlugInName != photoinfo.HpLayoutPlugInName)
				return false;
			if (!WhiteBorder.Equals(photoinfo.WhiteBorder))
				return false;
			if (PhotoList != photoinfo.PhotoList)
				return false;
			return true;
		}
		/// <summary>
		/// object.Equals returns true for two nulls and false when only one is null before calling
		/// the Equals override, so neither operator recurses into itself or throws on null.
		/// </summary>
		public static bool operator == (BinPackData x, BinPackData y)
		{
			return object.Equals(x, y);
		}
		public static bool operator != (BinPackData x, BinPackData y)
		{
			return !object.Equals(x, y);
		}
		public override int GetHashCode()
		{
			return Version.GetHashCode() 
				^ Originator.GetHashCode()
				^ HpLayoutPlugInName.GetHashCode()
				^ WhiteBorder.GetHashCode()
				^ PhotoList.GetHashCode();
		}
	}

	[Serializable()]	
	public struct OneDimUnits
	{
		private float _Width;
		private UnitEnum _Units;

		public OneDimUnits(float w, UnitEnum ue) 
		{
			_Width = w;
			_Units = ue;
		}	
		public override string ToString()
		{
			return string.Format("{0} {1}", _Width, _Units);
		}

		public float Width
		{
			get { return _Width; }
			// The setter clamps negative values to 0, but the constructor stores them unchanged.
			set { _Width = (value >= 0) ? value : 0; }
		}
		public UnitEnum Units
		{
			get { return _Units; }
			set { _Units = value; }
		}
		/// <summary>
		/// Converts to hundredths of an inch, rounding by adding 0.5 before truncation. For
		/// example, 10 cm gives 1000 / 2.54 = 393.7, plus 0.5 is 394.2, so 394. An unknown unit
		/// yields 0.
		/// </summary>
		public int Standardize()
		{
			int w = 0;
			switch (_Units)
			{
				case UnitEnum.Inches:
					w = (int) (_Width * 100.0 + 0.5);
					break;
				case UnitEnum.Centimeters:
					w = (int) (_Width * 100.0 / 2.54 + 0.5);
					break;
				case UnitEnum.Millimeters:
					w = (int) (_Width * 100.0 / 25.4  + 0.5);
					break;
				default:
					break;
			}
			return w;
		}
	}

	[Serializable()]	
	public struct TwoDimUnits
	{
		private float _Width;
		private float _Height;
		private UnitEnum _Units;

		public TwoDimUnits(float w, float h, UnitEnum ue) 
		{
			_Width = w;
			_Height = h;
			_Units = ue;
		}	
		public override string ToString()
		{
			return string.Format("{0} x {1} {2}", _Width, _Height, _Units);
		}

		public float Width
		{
			get { return _Width; }
			set { _Width = (value >= 0) ? value : 0; }
		}
		public float Height
		{
			get { return _Height; }
			set { _Height = (value >= 0) ? value : 0; }
		}

		public UnitEnum Units
		{
			get { return _Units; }
			set { _Units = value; }
		}

		/// <summary>
		/// For example, the Card size of 54 x 86 mm becomes 213 x 339. A size of 6 x 4 in becomes
		/// 600 x 400, then is swapped to 400 x 600, so portrait and landscape forms of one size
		/// give the same Size.
		/// </summary>
		public Size Standardize()
		{
			int w = new OneDimUnits(_Width, _Units).Standardize();
			int h = new OneDimUnits(_Height, _Units).Standardize();

			if (w > h)  // flip if rotated
			{
				int temp = h;
				h = w;
				w = temp;
			} 
			return new Size(w, h);
		}
	}
}
