/*
 * Checks that AppLauncher.RunApplication passes back the exit code of a program in the installed
 * bin folder, and gives 1 when the program is missing.
 */
using VeltaTro;
using Xunit;

namespace VeltaTro.Tests
{
	public class AppLauncherTests
	{
		[Fact]
		public void RunApplicationReturnsTheExitCodeOfTheInstalledProgram()
		{
			Installed.Script("exits3", 3);
			Assert.Equal(3, AppLauncher.RunApplication("exits3", "", "one two"));
			Assert.Contains("exits3.exe one two", Installed.ReadLog());
		}

		[Fact]
		public void RunApplicationGivesOneAfterAnErrorBoxWhenTheProgramIsMissing()
		{
			// The missing program brings up an error box, and the call returns only after Return
			// is pressed.
			Installed.StartDismissing();
			try
			{
				Assert.Equal(1, AppLauncher.RunApplication("missing", "", ""));
			}
			finally
			{
				Installed.StopDismissing();
			}
		}
	}
}
