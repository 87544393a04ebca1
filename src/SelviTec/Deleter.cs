using System;
using System.IO;

namespace SelviTec
{
    /// <summary>
    /// Deletes the replaced executable. While it still runs Windows refuses; the next update deletes it then.
    /// </summary>
    public static class Deleter
    {
        public static void Delete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                Logger.Log.AddEntry("Delete " + path + " later: " + e.Message);
            }
        }
    }
}
