/*
 * Holds a picture's path and its own list of print sizes, and compares photos by value: equal
 * paths and size lists that match entry by entry in order.
 */
using System;
using System.Xml.Serialization;

namespace VeltaTro
{
	[Serializable]
	public class Photo
	{			
		public Photo()
		{
		}

		#region Properties
		private PhotoSizeCollection _PhotoSizeList = new PhotoSizeCollection();
		
		public PhotoSizeCollection PhotoSizeList
		{
			get
			{
				return _PhotoSizeList;
			}
		}
		#endregion

		#region Property - Path
		private string _Path;
		public string Path
		{
			get
			{
				return _Path;
			}
			set
			{
				_Path = value;
			}
		}
		#endregion

		#region Serialization
		public override string ToString()
		{
			return String.Format("\r\npath = {0}"
							+ "{1}"
							,_Path.ToString()
							,_PhotoSizeList.ToString());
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

			Photo testObj=(Photo)obj;
			// The == here is the collection's overloaded operator, so size lists are compared by
			// content, not by reference.
			return 	(this.Path == testObj.Path) 
				&& (this.PhotoSizeList == testObj.PhotoSizeList);
		}

		public static bool operator == (Photo x, Photo y)
		{
			return x.Equals(y);
		}

		public static bool operator != (Photo x, Photo y)
		{
			return !x.Equals(y);
		}

		public override int GetHashCode()
		{
			// Hashing only the path stays consistent with Equals, since equal photos always share
			// a path.
			return Path.GetHashCode();
		}
		#endregion
	}
}
