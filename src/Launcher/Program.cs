/*
 * Starts OSIRIS.exe from a fixed subfolder of the launcher's own directory and exits without
 * waiting for it. A missing file or a failed start shows an error box and returns 1; otherwise it
 * returns 0.
 */
namespace OSIRIS.Launcher;

using System.Diagnostics;
using System.IO;
using System.Windows;

internal static class Program
{
    [System.STAThread]
    private static int Main()
    {
        // Built from AppContext.BaseDirectory, so the path doesn't depend on the current
        // directory.
        var appContent = Path.Combine(System.AppContext.BaseDirectory, "bin", "Debug", "net10.0-windows");
        var exePath = Path.Combine(appContent, "OSIRIS.exe");

        if (!File.Exists(exePath))
        {
            MessageBox.Show(
                "Die OSIRIS-Programmdateien fehlen. Bitte entpacke das vollständige Paket erneut.",
                "OSIRIS konnte nicht gestartet werden",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return 1;
        }

        try
        {
            // The working directory is the executable's own folder, so its relative paths resolve
            // there.
            Process.Start(new ProcessStartInfo
            {
                FileName = exePath,
                WorkingDirectory = appContent,
                UseShellExecute = true,
            });
            return 0;
        }
        catch (System.Exception exception)
        {
            MessageBox.Show(
                "OSIRIS konnte nicht gestartet werden:\n\n" + exception.Message,
                "OSIRIS konnte nicht gestartet werden",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            return 1;
        }
    }
}
