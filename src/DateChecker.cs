/*
 * Finds photos whose camera dates lie more than 182 days in the past and shifts them by a chosen
 * offset. Setting DateInfo to the file-list XML counts those files among paths containing DCIM and
 * records their first and last dates. Setting NewFirstDate moves that range without changing its
 * length. AdjustPhotoDates then writes shifted dates into the images through the metadata
 * component and the map set by FileMapping, while GetDateInfoXml returns the XML with the same
 * shifts. All results live in the static data field, which each new instance replaces.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using HP.Utilities;
using HPQMETADATALib;

namespace VeltaTro 
{
	public class DateCheckerData 
	{
		public string dateInfo;
		public System.DateTime cameraDate;

		public System.DateTime firstDate;
		public System.DateTime lastDate;

		public System.DateTime newFirstDate;
		public System.DateTime newLastDate;

		public System.Collections.ArrayList suspicious = new System.Collections.ArrayList();

		public int numSuspicious;
		public int numPhotos;

		public string fileMapping;
	}

	public class DateChecker : IDateChecker 
	{
		private const string datePattern = "MM/DD/YYYY HH:MM:SS";

		/// <summary>
		/// The state is static, so every instance shares it; each new DateChecker starts it afresh.
		/// </summary>
		static DateCheckerData data = null;

		private System.TimeSpan deviceThreshold; // if camera date and device date are off by this much ...
		private System.TimeSpan sixMonths;       // if last date is this much earlier than today ...

		/// <summary>
		/// Sentinels for the min/max scan: firstDate starts at MaxValue and lastDate at MinValue,
		/// so the first suspicious date found replaces both.
		/// </summary>
		private System.DateTime oldDate;
		private System.DateTime futureDate;

		public DateChecker()
		{
			data = new DateCheckerData();
			sixMonths = System.TimeSpan.FromDays(182);
			deviceThreshold = System.TimeSpan.FromDays(1);
			oldDate = System.DateTime.MinValue;
			futureDate = System.DateTime.MaxValue;
		}

		public string DateInfo
		{
			get { return data.dateInfo; }
			set { UpdateDateInfo(value); }
		}

		public bool HasSuspiciousDates
		{
			get 
			{
				// True only when at least one date is suspicious and those dates span under 120
				// days. The count is checked first, so the sentinel values from an empty scan are
				// never compared. For example, suspicious dates 59 days apart give true.
				return (data.numSuspicious != 0) && (data.lastDate - data.firstDate < System.TimeSpan.FromDays(120));
			}
		}

		public int NumSuspicious
		{
			get { return data.numSuspicious; }
		}

		public int NumPhotos
		{
			get { return data.numPhotos; }
		}

		public string CameraDate
		{
			get { return DateTimeString(data.cameraDate); }
			set { data.cameraDate = ReadDateTime(value); }
		}
		
		public string SystemDate
		{
			get { return DateTimeString(System.DateTime.Now); }
		}

		public string FirstDate
		{
			get { return DateString(data.firstDate); }
		}

		public string LastDate
		{
			get { return DateString(data.lastDate); }
		}

		public string NewFirstDate
		{
			get { return data.newFirstDate.ToShortDateString(); }
			set { ChangeDateRange(value);  }
		}

		public string NewLastDate
		{
			get { return DateString(data.newLastDate); }
		}

		public string FileMapping
		{
			set { data.fileMapping = value; }
		}

		public void AdjustPhotoDates()
		{
			AdjustAllPhotoDates();
		}

		public bool BadDeviceDate(string deviceTime)
		{
			return IsBadDeviceDate(deviceTime);
		}

		/// <summary>
		/// A future date gives a negative span and is never suspicious; a date 200 days ago is
		/// suspicious.
		/// </summary>
		private bool IsSuspiciousDate(System.DateTime date)
		{
			System.TimeSpan suspicious = System.DateTime.Now - date;

			return suspicious > sixMonths;
		}

		/// <summary>
		/// Takes the root element's inner XML as the camera time and stores it through CameraDate,
		/// changing the shared data. The date is bad when it differs from now by more than one day
		/// in either direction, for example a camera three days behind.
		/// </summary>
		private bool IsBadDeviceDate(string deviceTime)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(deviceTime);

			this.CameraDate = doc.DocumentElement.InnerXml;
			
			System.TimeSpan delta = System.DateTime.Now - data.cameraDate;
			return delta > deviceThreshold || delta < -deviceThreshold;
		}

		private void AdjustAllPhotoDates()
		{
			Log.Append("DateChecker", "AdjustAllPhotoDates");

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(data.dateInfo);

				// For example, if the first date is moved 400 days later, each suspicious file's
				// date moves forward 400 days.
				System.TimeSpan delta = data.newFirstDate - data.firstDate;

				MetadataAccessClass metadata = new MetadataAccessClass();
				if (metadata == null)
				{
					MessageBox.Show("The DLL HpqMtdat.dll is not properly installed on this machine.");
					return;
				}

				StringDictionary map = ImageMapFile.ImageMap(data.fileMapping);

				// main loop			
				foreach(XmlNode node in doc.DocumentElement.SelectNodes("fileInfo/file"))
				{
					string path = node.SelectSingleNode("camerapath").InnerText;
					// The camera path is reduced to its file name to look up the local file path
					// in the image map.
					path      = map[Path.GetFileName(path)];

					string modified     = node.SelectSingleNode("modified").InnerText;
					System.DateTime oldModified = ReadDateTime(modified);
					// Unlike UpdateDateInfo, no DCIM filter applies here, so every file with a
					// suspicious date is shifted.
					if (IsSuspiciousDate(oldModified))
					{
						System.DateTime newModified = oldModified + delta;

						Log.Append("DateChecker", "filename = " + path + "; new date = " + newModified.ToLongDateString());
						metadata.SetDate(path, newModified);
					}
				}
			}
			catch (System.Exception e)
			{
				// Any failure, such as a missing node or a parse error, is rethrown as a plain
				// Exception carrying only the original message.
				throw new System.Exception("DataChecker.AdjustAllPhotoDates: " + e.Message);
			}
		}

		/// <summary>
		/// Applies the same shift as AdjustPhotoDates to a fresh copy of the XML and returns the
		/// rewritten root element; the image files are not touched.
		/// </summary>
		public string GetDateInfoXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(data.dateInfo);
			System.TimeSpan delta = data.newFirstDate - data.firstDate;
			foreach (XmlNode node in doc.DocumentElement.SelectNodes("fileInfo/file/modified"))
			{
				System.DateTime oldModified = ReadDateTime(node.InnerText);

				if (IsSuspiciousDate(oldModified))
				{
					System.DateTime newModified = oldModified + delta;

					node.InnerText = ToDateTimeString(newModified);
				}
			}
			return doc.DocumentElement.OuterXml;
		}

		private void UpdateDateInfo(string xml)
		{
			Log.Append("DateChecker", string.Format("UpdateDateInfo (xml = {0})", xml));

			data.dateInfo = xml;

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			// Reset before the scan, so a second call does not keep the range or count from an
			// earlier list.
			data.firstDate = futureDate;
			data.lastDate = oldDate;
			data.numSuspicious = 0;
			
			foreach(XmlNode node in doc.DocumentElement.SelectNodes("fileInfo/file"))
			{
				string path = node.SelectSingleNode("camerapath").InnerText;
				if (path.ToUpper().IndexOf("DCIM") != -1)  // hack removing /mnt/DCIM + _RFID_mp from the calculation
				{
					string modified     = node.SelectSingleNode("modified").InnerText;
					System.DateTime date     = ReadDateTime(modified);

					if (IsSuspiciousDate(date)) {
						if (date > data.lastDate)
							data.lastDate = date;
						if (date < data.firstDate)
							data.firstDate = date;

						Log.Append("DateChecker", string.Format("SuspiciousDate (filename = {0}, date={1})", path, date.ToLongDateString()));
						data.numSuspicious++;
					}
				}
			}
			data.newFirstDate = data.firstDate;
			data.newLastDate  = data.lastDate;

			// Counts every file with a modified node, including those outside DCIM that the scan
			// skipped.
			data.numPhotos = doc.DocumentElement.SelectNodes("fileInfo/file/modified").Count;
		}
        
		private void ChangeDateRange(string newFirstDate)
		{
			Log.Append("DateChecker", string.Format("ChangeDateRange ({0})", newFirstDate));

			// Set the new first and last date.
			data.newFirstDate= ReadDateTime(newFirstDate);

			// Keeps the range length: with first and last suspicious dates 30 days apart, the new
			// last date is the new first date plus 30 days.
			System.TimeSpan range = data.lastDate - data.firstDate;
			data.newLastDate = data.newFirstDate + range;
		}
        
		private static string ToDateTimeString(System.DateTime date)
		{
			DateTimeFormatInfo dtfi =  new DateTimeFormatInfo(); 
										dtfi.FullDateTimePattern = datePattern; 

			return date.ToString(dtfi);
		}

		private static string DateTimeString(System.DateTime date)
		{
			return DateString(date) + " " + date.ToShortTimeString();
		}

		private static string DateString(System.DateTime date)
		{
			return date.ToLongDateString();
		}

		static private System.DateTime ReadDateTime(string dateString)
		{
			DateTimeFormatInfo dtfi =  new DateTimeFormatInfo(); 
								        dtfi.FullDateTimePattern = datePattern; 

			return System.DateTime.Parse(dateString, dtfi);
		}

	}

}
