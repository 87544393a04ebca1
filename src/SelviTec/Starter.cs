using System.Diagnostics;
using System.Windows.Forms;

namespace SelviTec
{
    /// <summary>
    /// Starts the updated executable and closes this one.
    /// </summary>
    public static class Starter
    {
        public static void Start(string path)
        {
            Process.Start(path);
            Application.Exit();
        }
    }
}
