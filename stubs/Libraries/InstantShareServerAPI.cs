// Stand-in for the sharing server's client library: only the members that src/ calls. The
// server is "installed" when the key HKLM SOFTWARE\MellaDor\DigitalImaging\InstantShare exists,
// and offers the service ids listed, comma-separated, in its string value Services.
using System;
using Microsoft.Win32;

namespace HP.InstantShare
{
	public class ServiceClassInfo
	{
	}

	public class InstantShareServerAPI
	{
		private const string serverKey = "SOFTWARE\\MellaDor\\DigitalImaging\\InstantShare";

		private string[] services;

		private InstantShareServerAPI(string[] services)
		{
			this.services = services;
		}

		public static InstantShareServerAPI Instance()
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(serverKey);
			if (key == null)
			{
				throw new Exception("No sharing server installed: " + serverKey);
			}
			string list = (string) key.GetValue("Services", "");
			key.Close();
			return new InstantShareServerAPI(list.Split(','));
		}

		/// <summary>
		/// A new ServiceClassInfo when the server offers the service id, else null.
		/// </summary>
		public ServiceClassInfo GetServiceClassInfo(int serviceTypeId)
		{
			foreach (string id in services)
			{
				if (id.Trim() == serviceTypeId.ToString())
				{
					return new ServiceClassInfo();
				}
			}
			return null;
		}
	}
}
