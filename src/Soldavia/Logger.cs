/*
 * Appends time-stamped lines to a text file. The constructor can delete an existing file and then
 * writes a start marker; each Log call opens, appends to and closes the file, so no handle stays
 * open between calls.
 */
using System;
using System.IO;

namespace Soldavia
{
    public class Logger
    {
        public string LogFilename
        {
            get { return fName; }
            set { fName = value; }
        }

        private string fName = "";

        /// <summary>
        /// With createNew false, earlier content is kept and the start marker is appended after it.
        /// </summary>
        public Logger(string filename, bool createNew)
        {
            fName = filename;
            if (createNew)
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
            Log("------------------------- Log started -------------------------");
        }

        /// <summary>
        /// Logs message to default filename... :)
        /// </summary>
        /// <param name="message">message</param>
        public void Log(string message)
        {
            // File.AppendText creates the file if it does not exist; the prefix uses the local
            // short date and short time.
            StreamWriter writer = File.AppendText(fName);
            writer.WriteLine("[" + DateTime.Now.ToShortDateString() + " " +
                DateTime.Now.ToShortTimeString() + "] " + message);
            writer.Close();
        }
    }
}
