/*
 * Two helpers: one turns an id into SQL text, the other appends exceptions to Error.log.
 */
using System;
using System.Globalization;
using System.IO;

namespace SBase
{
    public class Utils
    {
        public enum LogType { WriteOnly }

        public static string SQLSetIdStr(int pID)
        {
            // Example: 7 gives "7", while 0 or -1 give NULL.
            return pID > 0 ? pID.ToString(CultureInfo.InvariantCulture) : "NULL";
        }

        public static void WriteLog(Exception pException, LogType pLogType)
        {
            // Each entry is a local timestamp, the exception's full text and a newline, appended
            // to Error.log in the base directory.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Error.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + pException + Environment.NewLine);
        }
    }
}
