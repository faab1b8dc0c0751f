// Stand-in for the imaging suite's photo metadata library: only the member that src/ calls.
using System;
using System.IO;

namespace HPQMETADATALib
{
	public class MetadataAccessClass
	{
		/// <summary>
		/// Sets the file's last-write time, the date that the date XML calls "modified".
		/// </summary>
		public void SetDate(string path, DateTime date)
		{
			File.SetLastWriteTime(path, date);
		}
	}
}
