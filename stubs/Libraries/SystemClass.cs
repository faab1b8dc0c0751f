// Stand-in for the imaging suite's system utility library: only the members that src/ calls.
using System.Collections;
using Microsoft.Win32;

namespace HPQUTILLib
{
	public interface ISystem
	{
		string GetLocalString(int id);

		int IsSnapfishAvailable();
	}

	public class SystemClass : ISystem
	{
		private static Hashtable strings = new Hashtable();

		static SystemClass()
		{
			strings[3214] = "Panorama Stitching";
			strings[5402] = "An error occurred while stitching panoramas: ";
			strings[5403] = "No panorama stitching software is installed.";
			strings[5404] = "There is a problem in the panorama XML.";
			strings[5405] = "The panorama stitching software is not registered correctly.";
			strings[5406] = "The panorama job file could not be written.";
			strings[5407] = "Some images could not be stitched.";
		}

		/// <summary>
		/// The text of a string id, or an empty string for an id that the table does not hold.
		/// </summary>
		public string GetLocalString(int id)
		{
			string text = (string) strings[id];
			if (text == null)
			{
				return "";
			}
			return text;
		}

		/// <summary>
		/// The DWORD value Snapfish under HKLM SOFTWARE\MellaDor\DigitalImaging\Services, 0 when it
		/// is absent.
		/// </summary>
		public int IsSnapfishAvailable()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\MellaDor\\DigitalImaging\\Services");
			if (key == null)
			{
				return 0;
			}
			object value = key.GetValue("Snapfish");
			key.Close();
			if (value == null)
			{
				return 0;
			}
			return (int) value;
		}
	}
}
