namespace VeltaTro
{
	/// <summary>
	/// Texts of AppLauncher's error box.
	/// </summary>
	public class Res
	{
		// {0} is the program path that was not found.
		public static readonly string StrAppErr = "The program {0} could not be found.";
		public static readonly string StrErrTitle = "Error";
	}
}
