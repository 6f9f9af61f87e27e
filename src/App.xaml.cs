using System.Windows;

namespace OSIRIS
{
    public partial class App : Application
    {
        /// <summary>
        /// The command-line arguments are media files for the playlist.
        /// </summary>
        private void App_Startup(object sender, StartupEventArgs e)
        {
            new MediaPlayerWindow(e.Args).Show();
        }
    }
}
