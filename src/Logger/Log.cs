using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Logger
{
    /// <summary>
    /// Static log class to save all program events. Log is accessible from anywhere in the whole program. 
    /// </summary>
    public static class Log
    {
        private static StreamWriter file;
        private static List<LogEntry> _log = new List<LogEntry>();
        private static string path = "log.txt";
        private static bool writeLog = false;

        /// <summary>
        /// Delegate for new log entries
        /// </summary>
        public delegate void NewEntryEventHandler(LogEntry le);

        /// <summary>
        /// Event to be fired, when a new entry was created
        /// </summary>
        public static event NewEntryEventHandler NewEntry;

        /// <summary>
        /// Path fo the log file
        /// </summary>
        public static string Path
        {
            get { return path; }
            set
            {
                // Changing the path closes the current file and opens the new one. File writing
                // ends up on even if it was off before.
                if (value != path)
                {
                    WriteLog = false;
                    path = value;
                    WriteLog = true;
                }
            }
        }

        /// <summary>
        /// Autowrite mode to log into file
        /// </summary>
        public static bool WriteLog
        {
            get
            {
                return writeLog;
            }
            set
            {
                if (!writeLog && value == true)
                {
                    // append is false, so an existing file at Path is overwritten.
                    // Encoding.Unicode writes UTF-16.
                    file = new StreamWriter(Path, false, Encoding.Unicode);
                    writeLog = true;
                }
                else if (writeLog && value == false)
                {
                    writeLog = false;
                    file.Close();
                }
            }
        }

        /// <summary>
        /// Adds a new entry to the log
        /// </summary>
        /// <param name="text">Text to save in log</param>
        public static void AddEntry(string text)
        {
            LogEntry le = new LogEntry(DateTime.Now, text);
            _log.Add(le);
            // The entry is always kept in memory, whether or not file writing succeeds.
            if (WriteLog && file != null)
            {
                try
                {
                    file.WriteLine(le.DisplayMember);
                    // Flushing after every line puts each entry in the file immediately.
                    file.Flush();
                }
                catch (Exception e)
                {
                    // Writing is switched off before the error is logged, so the nested AddEntry
                    // skips the file and recurses only once.
                    WriteLog = false;
                    AddEntry(e.Message);
                }
            }

            // Raised for every entry, including the one that reports a write error.
            if (NewEntry != null)
                NewEntry.Invoke(le);
        }

        /// <summary>
        /// Retrieve one entry from the log
        /// </summary>
        /// <param name="index">Index of the entry</param>
        /// <returns>LogEntry if index exists, otherwise null</returns>
        public static LogEntry GetEntry(int index)
        {
            // index must not be negative; only indexes past the end give null.
            if (_log.Count > index)
                return _log[index];
            return null;
        }

        /// <summary>
        /// Whole list of log entries
        /// </summary>
        public static List<LogEntry> GetEntries() { return _log; }

        /// <summary>
        /// Number of entries in the log
        /// </summary>
        public static int Count
        {
            get { return _log.Count; }
        }
    }

    /// <summary>
    /// Log entries, provides Time and text
    /// </summary>
    public class LogEntry
    {
        DateTime time;
        string text = "";

        /// <summary>
        /// Constructor of log entry. Determined by time and text, cannot be changed later. 
        /// </summary>
        /// <param name="t"></param>
        /// <param name="txt"></param>
        public LogEntry(DateTime t, string txt)
        {
            time = t;
            text = txt;
        }

        /// <summary>
        /// Time of the log entry
        /// </summary>
        public DateTime Time
        {
            get { return time; }
        }

        /// <summary>
        /// Text of the log entry
        /// </summary>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Display member for the list view of the log window
        /// </summary>
        public string DisplayMember {
            get {
                // DateTime.ToString uses the current culture's format.
                return Time.ToString() + ": " + Text;
            }
        }

        /// <summary>
        /// Output string
        /// </summary>
        /// <returns>DisplayMember</returns>
        public override string ToString()
        {
            return DisplayMember;
        }
    }
}
