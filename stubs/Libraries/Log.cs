// Stand-in for the imaging suite's logging library: only the member that src/ calls.
using System;
using System.IO;

namespace HP.Utilities
{
	public class Log
	{
		/// <summary>
		/// Appends one line "category: message" to VeltaTro.log in the temp folder.
		/// </summary>
		public static void Append(string category, string message)
		{
			File.AppendAllText(Path.GetTempPath() + "VeltaTro.log", category + ": " + message + Environment.NewLine);
		}
	}
}
