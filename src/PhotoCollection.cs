/*
 * Keeps an ordered list of Photo objects with index-checked insert and remove, a text dump, and
 * value equality that compares photos pairwise in order.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace VeltaTro
{
	[XmlRootAttribute(Namespace="", IsNullable=false)]
	public class PhotoCollection : CollectionBase
	{		
		public PhotoCollection() 
		{
		}

		public void Add( Photo photoToAdd ) 
		{
			List.Add( photoToAdd );
		}

		public void Insert( int index, Photo photoToInsert ) 
		{
			// Index may equal Count, which appends; e.g. with 3 photos, indexes 0 to 3 are
			// accepted and anything else throws ArgumentException.
			if (index > this.Count | index < 0)
			{
                throw new ArgumentException("Argument out of range", "index");
			}
			this.List.Insert(index, photoToInsert);
		}

		public void Remove( int index ) 
		{
			if (index > this.Count - 1 | index < 0)
			{
                throw new ArgumentException("Argument out of range", "index");
			}
			this.List.RemoveAt(index);
		}


		public Photo this[int index]  
		{
			get  
			{
				return ( Photo ) List[index];
			}
			set  
			{
				List[index] = value;
			}
		}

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

			PhotoCollection testObj=(PhotoCollection)obj;
			if (Count != testObj.Count)
			{
				return false;
			}

			for (int i=0;i<Count;i++)
			{
				// Photo's != calls Photo.Equals, so each pair is compared by path and size list,
				// not by reference.
				if (testObj[i] != this[i])
				{
					return false;
				}
			}

			return true;
		}

		public static bool operator == (PhotoCollection x, PhotoCollection y)
		{
			return x.Equals(y);
		}

		public static bool operator != (PhotoCollection x, PhotoCollection y)
		{
			return !x.Equals(y);
		}

		public override int GetHashCode()
		{
			if (Count == 0)
				return 0;

			// Mixes only the first and last photo; a single photo gives x ^ x = 0, the same as an
			// empty collection.
			return this[Count-1].GetHashCode() ^ this[0].GetHashCode();
		}
	}
}
