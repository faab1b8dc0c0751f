/*
 * Declares launching a gallery and running an intent, each given a details file.
 */
namespace VeltaTro
{
    public interface IGalleryLauncher
    {
        void LaunchGallery( string detailsFile );

        int ExecuteSnapfishIntent(string intentXml, string detailsFile);
    }
}
