/*
 * Static file helpers for the updater: reading a file as UTF-8 text, hashing a file with MD5 into
 * a hex string or a folded 64-bit number, checking read and write access through FileAccessRights,
 * and deleting files or directory trees with retries. A missing file yields an empty hash string
 * or zero, and the delete helpers return at once when there is nothing to delete.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

namespace OnlineUpdate.util
{
    public class FileUtil
    {
        public static string ReadAllText(string path)
        {
            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                String returnvalue = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();
                return returnvalue;
            }
        }

        public static string fileToMD5(string filename)
        {
            if (File.Exists(filename))
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        byte[] b = md5.ComputeHash(stream);
                        // Sixteen hash bytes become 32 lowercase hex characters with the dashes
                        // removed.
                        return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
                    }
                }
            }
            else
                return "";
        }

        public static long fileToMD5Long(string filename)
        {
            long value = 0;
            string s = fileToMD5(filename);
            if (s != "")
            {
                // The first and last 16 hex digits are each parsed as a signed 64-bit value and
                // added. A half starting with 8 to f parses as negative, and the sum wraps unless
                // overflow checking is on. For example, halves 0000000000000001 and
                // 0000000000000002 give 3.
                value = Convert.ToInt64(s.Substring(0, 16), 16);
                value = value + Convert.ToInt64(s.Substring(16), 16);
            }
            return value;
        }

        public static bool hasWritePermission(String FilePath)
        {
            // Any exception from building or querying FileAccessRights is swallowed, so a failed
            // check reports false.
            try
            {
                FileAccessRights fileAccessRights = new FileAccessRights(FilePath);

                if (fileAccessRights.canWrite() && fileAccessRights.canRead())
                {
                    return true;
                }
            }
            catch { }

            return false;
        }

        public static void deleteFile(String filename, Int32 retry = 5)
        {
            Exception exc = null;
            // Makes at most retry attempts, waiting 100 ms after each failure. With the default of
            // 5, a locked file gets five tries before the final check.
            while (retry > 0)
            {
                if (!File.Exists(filename))
                    return;
                try
                {
                    File.Delete(filename);
                }
                catch (Exception e)
                {
                    exc = e;
                    System.Threading.Thread.Sleep(100);
                }
                retry--;
            }
            // Throws only if the file still exists after the loop, wrapping the last exception. A
            // retry of zero or less skips the loop, so an existing file throws at once with a null
            // inner exception.
            if (File.Exists(filename))
                throw new Exception("Error deleting file: " + filename, exc);
        }

        public static void deleteDirectory(String filename, Int32 retry = 5)
        {
            Exception exc = null;
            while (retry > 0)
            {
                if (!Directory.Exists(filename))
                    return;
                try
                {
                    // The true flag removes the directory's files and subdirectories as well.
                    Directory.Delete(filename, true);
                }
                catch (Exception e)
                {
                    exc = e;
                    System.Threading.Thread.Sleep(100);
                }
                retry--;
            }
            if (Directory.Exists(filename))
                throw new Exception("Error deleting file: " + filename, exc);
        }
    }
}
