namespace VeltaTro
{
	/// <summary>
	/// The codes that GalleryLauncher.ExecuteSnapfishIntent returns.
	/// </summary>
	public enum SFLAUNCH
	{
		SUCCESS = 0,
		BADPARAM,
		NOINTENTS,
		NOSNAPFISH,
		NUMFILES
	}
}
