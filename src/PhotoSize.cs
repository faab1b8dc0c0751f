/*
 * Describes one print order line: a standard size, a custom size that ToString shows only for
 * Custom, and a quantity kept at zero or more.
 */
using System;
using System.Xml.Serialization;

namespace VeltaTro
{
	[Serializable]
	public class PhotoSize : ICloneable
	{
		#region Member ivars
		private PhotoSizeEnum _StandardSize;
		private TwoDimUnits	 _CustomSize;
		private int _Quantity;
		#endregion

		#region Constructors
		public PhotoSize()
		{
			_StandardSize = PhotoSizeEnum.in2p5x3p25;
			_CustomSize = new TwoDimUnits();
			_Quantity = 0;
		}
		#endregion

		#region Method - Clone
		public object Clone()
		{
			PhotoSize newSize = new PhotoSize();
			newSize.StandardSize = this.StandardSize;
			newSize.CustomSize = this.CustomSize;
			newSize.Quantity = this.Quantity;
			return newSize;
		}
		#endregion
		
		#region Property - StandardSize
		public PhotoSizeEnum StandardSize
		{
			get
			{
				return _StandardSize;
			}
			set
			{
				_StandardSize = value;
			}
		}
		#endregion

		#region Property - CustomSize
		public TwoDimUnits CustomSize
		{
			get
			{
				return _CustomSize;
			}
			set
			{
				_CustomSize = value;
			}
		}
		#endregion

		#region Property - Quantity
		public int Quantity
		{
			get
			{
				return _Quantity;
			}
			set
			{
				// Negative quantities are clamped, e.g. setting -3 stores 0.
				_Quantity = value >= 0 ? value : 0;
			}
		}
		#endregion

		#region Serialization
		public override string ToString()
		{
			// Looks up the display name by the enum's integer value, so a quantity of 2 gives "[2]
			// " followed by that name.
			string output = String.Format("[{0}] {1}"			 
					 ,_Quantity.ToString()
					 ,BinPackData.PhotoSizeName[(int)this.StandardSize].ToString());
			if (_StandardSize == PhotoSizeEnum.Custom)
			{
				output += " " + _CustomSize.ToString();
			}
			return output;
		}
		#endregion
		
		#region Comparison
		public override bool Equals(object obj)
		{
			//Check for null and compare run-time types.
			if ((obj == null) || (this.GetType()!=obj.GetType()))
			{
				return false;
			}

			PhotoSize testObj=(PhotoSize)obj;
			// The custom size is compared even when the standard size is not Custom, so two
			// otherwise equal entries differ if their unused custom sizes differ.
			return 	(this.StandardSize == testObj.StandardSize) 
				&& (this.CustomSize.Equals(testObj.CustomSize)) 
				&& (this.Quantity == testObj.Quantity);
		}

		public static bool operator == (PhotoSize x, PhotoSize y)
		{
			return x.Equals(y);
		}

		public static bool operator != (PhotoSize x, PhotoSize y)
		{
			return !x.Equals(y);
		}

		public override int GetHashCode()
		{
			// Equal sizes share StandardSize and Quantity, so they hash alike; e.g. an enum value
			// of 3 with quantity 5 gives 3 ^ 5 = 6.
			return (int)StandardSize ^ Quantity;
		}
		#endregion
	}
}
