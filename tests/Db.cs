/*
 * Helpers shared by the tests: twelve-hex-digit ids, SQL run through the mariadb command-line
 * client, and one DataTable column read as strings.
 */
namespace MIROLIX.SCD.DataAccess.Tests
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Fresh ids, and SQL run straight in MariaDB: rows that the library has no call to write, and the stand-in's sessions.
    /// </summary>
    internal static class Db
    {
        public static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static string Execute(string sql)
        {
            // -N drops the column-name header and -e runs the SQL and exits, so a single value
            // comes back as bare text. CoreConnection is the client's first non-option argument,
            // which it reads as the database name.
            var start = new ProcessStartInfo("mariadb", new[] { "CoreConnection", "-N", "-e", sql }) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit turns the client's error output into an exception.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(error);
                }
                return output.Trim();
            }
        }

        public static string[] Column(System.Data.DataTable table, string column)
        {
            // Each cell goes through Convert.ToString, so numbers compare as their text and DBNull
            // becomes an empty string.
            return table.Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToString(r[column])).ToArray();
        }
    }
}
