using System.Diagnostics;

namespace SelviTec
{
    /// <summary>
    /// Starts the updated executable; the main window then closes this one.
    /// </summary>
    public static class Starter
    {
        public static void Start(string path)
        {
            // Updater joins the path with '\', which under Mono on Linux would give the new process the wrong folder
            Process.Start(path.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
    }
}
