using System;
using System.Collections;
using System.IO;
using System.Collections.Specialized;
using HP.Utilities;

namespace VeltaTro
{
	#region Doc
	/* This class is designed to take the DPOF byte stream or .MRK file supplied by the 
	 * HP Photosmart 315 or Sony DSC-P7 digital cameras, and convert it into a simple,
	 * array of DpofItem objects, which describe the application of a Print, Index Print,
	 * or Batch operation.
	 *
	 * Sony PictureCollectionPrintState.mrk format is not supported!
	 *
	 */
	#endregion

	public class DpofParser
	{
		public static readonly string DPOF_JOB      = "[JOB]";
		public static readonly string DPOF_QUANTITY = "PRT QTY";     // Number of copies
		public static readonly string DPOF_TYPE     = "PRT TYP";     // STD or IDX
		public static readonly string DPOF_IMAGE    = "IMG SRC";


		private string m_DpofFile;


		// Don't let anyone create us without giving us a DPOF source.
		protected DpofParser() {} 

		// Build the DPOF sequencer given the target buffer
		public DpofParser(string dpofPath)
		{
			m_DpofFile = dpofPath;
		}

		/// <summary> 
		/// Consumes and parses through the target DPOF buffer, returning an ArrayList
		/// of DpofItems, in the order in which these DpofItems were read from the 
		/// source .MRK file.
		/// </summary> 
		/// <remarks>
		/// Any images requesting a qty less than 1 in the .MRK returns a single copy
		/// for that item in the returned DpofItem collection.
		/// <para>
		/// Any syntactically illegal images (i.e. not conforming to DPOF syntax) are 
		/// ignored in the returned DpofItem collection.
		/// </para>
		/// </remarks>
		public ArrayList Parse()
		{
			StringReader dpofReader = new StringReader(m_DpofFile);

			ArrayList dpofItemList = DpofLineIterator(dpofReader);
			return dpofItemList;			
		}


		/// <summary> 
		/// Iterates through the lines of the target DPOF file.
		/// </summary> 
		/// <remarks>
		/// For each line of the DPOF file, requests the next DpofItem object
		/// from the DpofParser implementation until the end of stream is reached.
		/// </remarks>
		private ArrayList DpofLineIterator(StringReader reader)
		{
			ArrayList returnlist = new ArrayList();
			// Lines before the first [JOB] marker are skipped; each later [JOB] closes the current
			// item if it has any images.
			bool dpofStarted = false;
			bool imagesInJob = false;
			DpofItem currentItem = new DpofItem();

			while (reader.Peek() > -1) 
			{
				string line = reader.ReadLine();

				if (!dpofStarted)
				{
					if (line.IndexOf(DPOF_JOB) >= 0) 
					{
						dpofStarted = true;
					} 
					continue;
				} 
				else 
				{
					if (line.IndexOf(DPOF_JOB) >= 0) 
					{
						dpofStarted = true;
						if (imagesInJob)
						{
							returnlist.Add(currentItem);
							imagesInJob = false;
						}
						currentItem = new DpofItem();
					}
					if (line.IndexOf(DPOF_QUANTITY) >= 0) 
					{
						string[] id_value = line.Split(new char[] {'='});
						if (id_value.GetLength(0) == 2) 
						{
							try {
								// Int32.Parse can also throw OverflowException, which is not
								// caught here and leaves Parse.
								currentItem.Copies = Int32.Parse(id_value[1].Trim());
							} catch (FormatException) {
								currentItem.Copies = 1;
							}
						}
						// The Copies setter already turns 0 or negative values into 1, so this
						// line never changes the result.
						if (currentItem.Copies == 0) currentItem.Copies = 1;
					}			
					if (line.IndexOf(DPOF_TYPE) >= 0) 
					{
						string[] id_value = line.Split(new char[] {'='});
						if (id_value.GetLength(0) == 2)
						{
							string printType = id_value[1].Trim();
							
							if (printType.CompareTo("IDX") == 0)
							{
								currentItem.IndexPrint = true;
							}
							else
							{
								currentItem.IndexPrint = false;
							}
						}
					}
					if (line.IndexOf(DPOF_IMAGE) >= 0) 
					{
						string[] id_value = line.Split(new char[] {'='});
						if (id_value.GetLength(0) == 2) 
						{
							string imagefile = id_value[1].Trim();
							// The image value must be one quoted path; splitting on '"' then gives
							// exactly three parts, and the middle part is the path.
							string[] pathonly = imagefile.Split(new char[] {'"'});
							if (pathonly.GetLength(0) == 3)
							{
								currentItem.AddImage(pathonly[1].Trim());
								imagesInJob = true;
							}
						}
					}
				}
			}
			// The last item is added like the items closed by a later [JOB], index prints too.
			if (imagesInJob) 
			{
				returnlist.Add(currentItem);
			}
			return returnlist;
		}

		
		/// <summary>
		/// Returns the number of photos requested in <see cref="dpofFile"/>
		/// which came from a hardware menu device (such as a camera).
		/// </summary>
		/// <remarks>
		/// The Camera and LCD, whether they both get the DPOF file, will never
		/// duplicate work.  The DPOF is negotiated between the camera and LCD,
		/// and only the final answer is written to the memory device.
		/// <para>This returns the number of image files in the DPOF of the memory device
		/// that such a hardware device recorded.
		/// </para>
		/// </remarks>
		static public int DpofCounter(string dpofFile)
		{
			Log.Append("DpofParser", "DpofCounter");
			StringReader reader = new StringReader(dpofFile);
			int returncount = 0;
			int currentcopies = 1;
			while (reader.Peek() > -1) 
			{
				string line = reader.ReadLine();
				if (line.IndexOf(DPOF_JOB) >= 0) 
				{
					currentcopies = 1;
				} 
				else if (line.IndexOf(DPOF_QUANTITY) >= 0) 
				{
					string[] id_value = line.Split(new char[] {'='});
					if (id_value.GetLength(0) == 2) {
						try {
							// This value is not trimmed, unlike in DpofLineIterator; Int32.Parse
							// still accepts surrounding whitespace.
							currentcopies = Int32.Parse(id_value[1]);
						} catch (FormatException) {
							currentcopies = 1;
						}
						// As in Parse, a quantity below 1 is one copy.
						if (currentcopies < 1) currentcopies = 1;
					}
				} 
				else if (line.IndexOf(DPOF_IMAGE) >= 0) 
				{
					returncount += currentcopies;
				}
			}
			Log.Append("DpofParser", "DpofCounter = " + returncount);
			return returncount;
		}
	}


	/// <summary>
	/// Class used to represent ONE DPOF item..  This is the smallest piece of DPOF information
	/// used by the kiosk (Service).   There is no "DPOF item list" class, but it's simple
	/// to combine these if desireable. 
	/// 
	/// </summary>
	public class DpofItem
	{
		private int m_Copies;							
		private bool m_IndexPrint;
		private StringCollection m_Images;

		public DpofItem() 
		{ 
			m_Copies = 1; 
			m_IndexPrint = false;
			m_Images = new StringCollection();
		}

		public DpofItem(int  argCopies, bool argIndexPrint) 
		{
			m_Copies = argCopies;
			m_IndexPrint = argIndexPrint;
			m_Images = new StringCollection();
		}

		public void AddImage(string imagePath)
		{
			m_Images.Add(imagePath);
		}

		public StringCollection GetImages()
		{
			return m_Images;
		}

		public int Copies 
		{
			get { return m_Copies; }
			set 
			{ 
				// Zero or negative copy counts are stored as 1.
				if (value <= 0)
				{
					m_Copies = 1;
					return;
				}
				m_Copies = value; 
			} 
		}

		public bool IndexPrint
		{
			get { return m_IndexPrint; }
			set { m_IndexPrint = value; }
		}

		public override string ToString() 
		{
			string StringReturn = "Item Quantity: " + m_Copies.ToString()
								  + "  Index: " + m_IndexPrint.ToString();
			StringEnumerator ie = m_Images.GetEnumerator();
			ie.Reset();
			while (ie.MoveNext()) 
			{
				StringReturn += "\n" + ie.Current;
			}
			return StringReturn; 
		}
	}
}
