/*
 * Keeps an ordered list of PhotoSize entries with deep cloning, index-checked insert and remove, a
 * text dump, and value equality that compares entries pairwise in order.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace VeltaTro
{
	[XmlRootAttribute(Namespace="", IsNullable=false)]
	public class PhotoSizeCollection : CollectionBase, ICloneable
	{
		#region Constructors
		public PhotoSizeCollection() 
		{
		}
		#endregion

		#region Method - Clone
		public object Clone()
		{
			PhotoSizeCollection newCol = new PhotoSizeCollection();
			for(int i=0;i<Count;i++)
			{
				// Each entry is cloned rather than shared, so changing a size in the copy, such as
				// its Quantity, leaves the original entry untouched.
				newCol.Add((PhotoSize)this[i].Clone());
			}
			return newCol;
		}
		#endregion

		#region Collection Methods
		public void Add( PhotoSize sizeToAdd ) 
		{
			List.Add( sizeToAdd );
		}

		public void Insert( int index, PhotoSize sizeToInsert ) 
		{
			// Index may equal Count, which appends; negatives or anything past Count throw
			// ArgumentException.
			if (index > this.Count | index < 0)
			{
				throw new ArgumentException("Argument out of range", "index");
			}
			this.List.Insert(index, sizeToInsert);
		}

		public void Remove( int index ) 
		{
			if (index > this.Count - 1 | index < 0)
			{
				throw new ArgumentException("Argument out of range", "index");
			}
			this.List.RemoveAt(index);
		}


		public PhotoSize this[int index]  
		{
			get 
			{
				return ( PhotoSize ) List[index];
			}
			set 
			{
				List[index] = value;
			}
		}
		#endregion

		#region Equality
		public override string ToString()
		{
			string returnStr = "";
			for(int i=0;i<Count;i++)
			{
				returnStr += "\r\n" + this[i].ToString();
			}

			return returnStr;
		}

		public override bool Equals(object obj)
		{
			//Check for null and compare run-time types.
			if ((obj == null) || (this.GetType()!=obj.GetType()))
			{
				return false;
			}

			PhotoSizeCollection testObj=(PhotoSizeCollection)obj;
			if (Count != testObj.Count)
			{
				return false;
			}

			for (int i=0;i<Count;i++)
			{
				// PhotoSize's != calls its Equals, so entries match on standard size, custom size
				// and quantity; the same entries in another order are unequal.
				if (testObj[i] != this[i])
				{
					return false;
				}
			}

			return true;
		}

		public static bool operator == (PhotoSizeCollection x, PhotoSizeCollection y)
		{
			return x.Equals(y);
		}

		public static bool operator != (PhotoSizeCollection x, PhotoSizeCollection y)
		{
			return !x.Equals(y);
		}

		public override int GetHashCode()
		{
			if (Count == 0)
				return 0;
			
			// Uses only the first and last entries; with one entry the result is x ^ x = 0.
			return this[Count-1].GetHashCode() ^ this[0].GetHashCode();
		}
		#endregion
	}
}
