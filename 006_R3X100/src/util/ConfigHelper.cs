/*
 * Reads and writes configuration archives as zip files. saveToEasyFile flattens an
 * EasyConfiguration into key=value text and stores it with a device-info text and a UTF-8 comment.
 * loadEasyConfigFromFile reads that text back into a new EasyConfiguration, records which keys
 * were set, missing, unknown or failed, and fills missing keys from defaults. The instance fields
 * hold the outcome of the last load for the caller to read after the call. Static helpers read
 * only the comment, or a language-specific name, description and picture, from such an archive,
 * and fill a comment template with date, time and device placeholders.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using R3X_1_0_0.communication.messages;

namespace R3X_1_0_0.util
{
    class ConfigHelper
    {
        /// <summary>
        /// Keys and values from the last loaded file that were successfully set on the result;
        /// stays null until an archive with a Configuration.txt entry has been loaded.
        /// </summary>
        public Dictionary<string, long> loadedValues;
        /// <summary>
        /// Set to 2 once a configuration entry has been parsed, whether or not errors were counted;
        /// otherwise it keeps its previous value.
        /// </summary>
        public int loadresult;
        /// <summary>
        /// Incremented for each key that could not be set or given a default;
        /// loadEasyConfigFromFile does not reset it at the start, so counts from several loads on
        /// one instance add up.
        /// </summary>
        public int errorcount;
        public List<string> missingKeys;
        public List<string> unknownKeys;
        /// <summary>
        /// Keys from the file whose value setAttribute rejected; they are left out of loadedValues,
        /// so if they belong to EasyConfiguration they also end up in missingKeys and receive a
        /// default.
        /// </summary>
        public List<string> errorKeysSetValue;
        /// <summary>
        /// Missing keys that have no default or whose default could not be set.
        /// </summary>
        public List<string> errorKeysSetMissingDefault;

        /// <summary>
        /// Text of the Comment.txt entry read by loadEasyConfigFromFile; left unchanged when the
        /// archive has no such entry.
        /// </summary>
        public string comment = "";

        /// <summary>
        /// Builds a Configuration and sets every key from ConfigurationDefaultValues.getDefaults()
        /// on it through reflection; one key that cannot be set aborts with an exception, so the
        /// defaults table and the Configuration type must match.
        /// </summary>
        public static Configuration getDefaultConfig()
        {
            Configuration config = new Configuration();

            foreach (string key in ConfigurationDefaultValues.getDefaults().Keys)
            {
                if (!ReflectionHelper.setAttribute(config, key, ConfigurationDefaultValues.getDefaults()[key]).Success)
                {
                    throw new Exception("Error setting defaultvalue");         
                }
            }
            return config;
        }

        /// <summary>
        /// Writes a zip with three entries in this order: Configuration.txt and DeviceInfo.txt as
        /// ASCII, then Comment.txt as UTF-8. File.Create overwrites an existing file of the same
        /// name.
        /// </summary>
        public static void saveToEasyFile(string filename, EasyConfiguration config, VersionMessage deviceVersion,
            string deviceName, string deviceDescription, string username, string comment)
        {
            // ASCII turns any non-ASCII character in the device name, user or description into
            // '?'; only the comment entry keeps full Unicode.
            var encoding = new System.Text.ASCIIEncoding();
            #region Configuration
            // Flattens the configuration into dotted key paths mapped to values, the same form
            // loadEasyConfigFromFile reads back.
            Dictionary<string, long> values = ReflectionHelper.analyse(config, "");

            // remove Version from Config
            values.Remove("system.version");
            
            using ZipOutputStream output = new ZipOutputStream(File.Create(filename));
            // With Zip64 off, the archive uses plain zip headers, which readers without Zip64
            // support can open.
            output.UseZip64 = UseZip64.Off;
            var config_entry = new ZipEntry("Configuration.txt");
            config_entry.DateTime = DateTime.Now;
            output.PutNextEntry(config_entry);
            // Each pair becomes one key=value line ending in CRLF; the loader splits on
            // whitespace, so those line breaks separate the entries.
            byte[] write_buffer = encoding.GetBytes(generateTextConfig(values));
            output.Write(write_buffer, 0, write_buffer.Length);
            #endregion
            #region DeviceInfo
            ZipEntry deviceinfo_entry = new ZipEntry("DeviceInfo.txt");
            string deviceInfo =
                "R3X Device Information\n" +
                "Device: " + VersionHelper.getDeviceNameString(deviceVersion) + ", " + VersionHelper.getHardwareVersionString(deviceVersion) + "\n" +
                "Serial: " + VersionHelper.getDeviceSerialString(deviceVersion) + "\n" +
                "Software: " + VersionHelper.getSoftwareVersionString(deviceVersion) + "\n" +
                "Timestamp: " + DateTime.Now.ToString("yyyyMMddHHmm") + "\n";

            if (username != null && username != "") 
                deviceInfo += "User: " + username + "\n";

            if (deviceName != null && deviceName != "") 
                deviceInfo += "Name: " + deviceName + "\n";

            // Line breaks become a literal backslash-n so the description stays on one
            // Description: line; CR is removed first, so a CRLF turns into a single \n.
            if (deviceDescription != null && deviceDescription != "") 
                deviceInfo += "Description: " + deviceDescription.Replace("\r", "").Replace("\n","\\n") + "\n";

            deviceinfo_entry.DateTime = DateTime.Now;
            output.PutNextEntry(deviceinfo_entry);
            byte[] deviceinfo_buffer = encoding.GetBytes(deviceInfo);
            output.Write(deviceinfo_buffer, 0, deviceinfo_buffer.Length);
            #endregion
            #region Comment
            ZipEntry comment_entry = new ZipEntry("Comment.txt");
            comment_entry.DateTime = DateTime.Now;
            output.PutNextEntry(comment_entry);
            // The comment must not be null, since GetBytes throws on a null string.
            byte[] comment_buffer = Encoding.UTF8.GetBytes(comment);
            output.Write(comment_buffer, 0, comment_buffer.Length);
            #endregion
            #region End
            // Close completes the zip by writing its central directory; the using declaration
            // disposes the stream again when the method returns.
            output.Flush();
            output.Close();
            #endregion
        }

        /// <summary>
        /// Buffers each entry in memory, keeping the text of Configuration.txt and Comment.txt and
        /// ignoring the rest, then builds an EasyConfiguration from the key=value lines. Returns
        /// null when there is no Configuration.txt; the result fields then keep their earlier
        /// values, though comment may still change.
        /// </summary>
        public EasyConfiguration loadEasyConfigFromFile(string filename)
        {
            EasyConfiguration result = null;

            using ZipInputStream input = new ZipInputStream(File.OpenRead(filename));
            ZipEntry entry;

            string config = null;

            // Entries are read in archive order; if a name occurs twice, the later entry wins.
            while ((entry = input.GetNextEntry()) != null)
            {
                if (entry.IsFile)
                {
                    MemoryStream write_stream = new MemoryStream();
                    input.CopyTo(write_stream);
                    write_stream.Flush();

                    if (entry.Name == "Configuration.txt")
                    {
                        // GetBuffer returns the stream's whole internal array, which can be longer
                        // than the data, so Length bounds the decoding to the bytes actually
                        // copied.
                        config = new ASCIIEncoding().GetString(write_stream.GetBuffer(), 0, (int)write_stream.Length);
                    }
                    if (entry.Name == "Comment.txt")
                    {
                        comment = Encoding.UTF8.GetString(write_stream.GetBuffer(), 0, (int)write_stream.Length);
                    }

                    write_stream.Close();
                }
            }

            input.Close();

            if (result == null && config != null)
            {
                result = new EasyConfiguration();

                // The capacity of 500 only presizes the dictionary; more keys still fit.
                loadedValues = new Dictionary<string, long>(500);

                errorKeysSetValue = new List<string>();

                // Split() with no arguments splits on any whitespace, so each CRLF leaves empty
                // pieces; these have no '=' and the length check below drops them.
                foreach (string line in config.Split())
                {
                    string[] sline = line.Split('=');

                    // Only pieces with exactly one '=' are used: "a.b=5" gives key a.b and value
                    // 5, while "a=b=c" or a piece without '=' is skipped silently.
                    if (sline != null && sline.Length == 2)
                    {
                        string key = sline[0];
                        // A non-numeric value such as "x=abc" makes ToInt64 throw FormatException,
                        // which ends the whole load with that exception.
                        long val = Convert.ToInt64(sline[1]);

                        if (!ReflectionHelper.setAttribute(result, key, val).Success)
                        {
                            errorKeysSetValue.Add(key);
                            errorcount++;
                        }
                        else
                        {
                            // Add throws ArgumentException on a duplicate key, so a key that
                            // appears twice in the file aborts the load.
                            loadedValues.Add(key, val);
                        }
                    }
                }

                // A fresh EasyConfiguration supplies the full set of expected keys to compare the
                // file against.
                Dictionary<string, long> exampleConfig = ReflectionHelper.analyse(new EasyConfiguration(), "");

                exampleConfig.Remove("system.version");

                // The version is never taken from the file, since saveToEasyFile drops it and it
                // is excluded from the comparison; it is set on the result here.
                result.system.version = 1;

                // missingKeys: something is in the exampleconfig but not in the loadedconfig
                missingKeys = exampleConfig.Keys.Except(loadedValues.Keys).ToList();

                // unknownKeys: something is in the loadedconfig but not in the exampleconfig
                unknownKeys = loadedValues.Keys.Except(exampleConfig.Keys).ToList();

                errorKeysSetMissingDefault = new List<string>();

                // insert default values for missing keys
                if(missingKeys.Count > 0)
                {
                    // A key absent from the defaults makes the indexer throw KeyNotFoundException,
                    // which the catch below records as an error for that key.
                    Dictionary<string, long> easyconfigDefault = ConfigurationDefaultValues.EasyConfigurationDefault();
                    foreach (string missingKey in missingKeys)
                    {
                        try
                        {
                            long missingKeyDefaultValue = easyconfigDefault[missingKey];

                            if (!ReflectionHelper.setAttribute(result, missingKey, missingKeyDefaultValue).Success)
                            {
                                errorKeysSetMissingDefault.Add(missingKey);
                                errorcount++;
                            }
                        }
                        catch
                        {
                            // does not have default

                            errorKeysSetMissingDefault.Add(missingKey);
                            errorcount++;
                        }
                    }
                }
                
                // Version is missing in loadedconfig by design - so it's not a loading error
                if(missingKeys.Contains("system.version"))
                {
                    missingKeys.Remove("system.version");
                    errorcount--;
                }

                loadresult = 2;
            }

            return result;
        }

        /// <summary>
        /// Returns the UTF-8 text of the first Comment.txt entry, or an empty string when there is
        /// none; scanning stops at that entry.
        /// </summary>
        public static string loadCommentFromFile(string filename)
        {
            string comment = "";

            using ZipInputStream input = new ZipInputStream(File.OpenRead(filename));
            ZipEntry entry;

            while ((entry = input.GetNextEntry()) != null)
            {
                if (entry.IsFile)
                {
                    MemoryStream write_stream = new MemoryStream();
                    input.CopyTo(write_stream);
                    write_stream.Flush();

                    if (entry.Name == "Comment.txt")
                    {
                        comment = Encoding.UTF8.GetString(write_stream.GetBuffer(), 0, (int)write_stream.Length);
                        break;
                    }

                    write_stream.Close();
                }
            }

            input.Close();

            return comment;
        }

        /// <summary>
        /// Reads comment.template from the user data folder in Encoding.Default and fills its
        /// placeholders with the current date and time and, when version info is known, the
        /// device's serial and software version. Returns an empty string if the template file does
        /// not exist.
        /// </summary>
        public static string loadCommentTemplate()
        {
            string result = "";

            if (File.Exists(Path.Combine(DeviceInterface.UserDataPath, "comment.template")))
            {
                string comment = File.ReadAllText(Path.Combine(DeviceInterface.UserDataPath, "comment.template"), Encoding.Default);

                // The replacement order is harmless: $DATETIME$ contains neither $DATE$ nor $TIME$
                // as a substring, because the letters after DATE and before TIME are not '$'. In
                // the formats the dots are literal, while ':' stands for the culture's time
                // separator.
                comment = comment.Replace("$DATE$", DateTime.Now.ToString("dd.MM.yyyy"));
                comment = comment.Replace("$TIME$", DateTime.Now.ToString("HH:mm"));
                comment = comment.Replace("$DATETIME$", DateTime.Now.ToString("dd.MM.yyyy, HH:mm"));

                VersionMessage currentVersionMessage = DeviceInterface.Device.versionInfo;
                // Without version info, $DA_SERIAL$ and $DA_VERSION$ are left in the text as they
                // are.
                if (currentVersionMessage != null)
                {
                    comment = comment.Replace("$DA_SERIAL$", VersionHelper.getDeviceSerialStringDisplay(currentVersionMessage));
                    comment = comment.Replace("$DA_VERSION$", VersionHelper.getSoftwareVersionString(currentVersionMessage));
                }

                result = comment;
            }

            return result;
        }

        #region Helpers
        /// <summary>
        /// Builds one key=value line with a CRLF ending for each pair, in dictionary enumeration
        /// order; for example, {a.b: 5} gives "a.b=5\r\n".
        /// </summary>
        private static string generateTextConfig(Dictionary<string, long> values)
        {
            string result = "";
            foreach (KeyValuePair<string, long> pair in values)
            {
                result += pair.Key + "=" + Convert.ToString(pair.Value) + "\r\n";
            }

            return result;
        }

        /// <summary>
        /// Result of loadAdditionalInfo; picture stays null and both texts stay empty when the
        /// archive lacks the matching entries.
        /// </summary>
        public class AdditionalInfo
        {
            public ImageSource picture;
            public string name = "";
            public string description = "";
        }

        /// <summary>
        /// Looks for a text entry named after the language and for PICTURE.JPG or PICTURE.PNG,
        /// comparing names case-insensitively, so "en" matches en.txt or EN.TXT. The first line of
        /// the text becomes the trimmed name and the remaining lines the description.
        /// </summary>
        public static AdditionalInfo loadAdditionalInfo(string filename, string language)
        {
            AdditionalInfo result = new AdditionalInfo();

            using ZipInputStream input = new ZipInputStream(File.OpenRead(filename));
            ZipEntry entry;

            byte[] pic = null;
            string info = null;

            while ((entry = input.GetNextEntry()) != null)
            {
                if (entry.IsFile)
                {
                    MemoryStream write_stream = new MemoryStream();
                    input.CopyTo(write_stream);
                    write_stream.Flush();

                    if (entry.Name.ToUpper() == (language + ".txt").ToUpper())
                    {
                        info = Encoding.Default.GetString(write_stream.GetBuffer(), 0, (int)write_stream.Length);
                    }
                    if (entry.Name.ToUpper() == "PICTURE.JPG")
                    {
                        // Take(Length) copies just the entry's bytes out of the larger internal
                        // buffer; if both pictures exist, the one later in the archive is used.
                        pic = write_stream.GetBuffer().Take((int)write_stream.Length).ToArray();
                    }
                    if (entry.Name.ToUpper() == "PICTURE.PNG")
                    {
                        pic = write_stream.GetBuffer().Take((int)write_stream.Length).ToArray();
                    }

                    write_stream.Close();
                }
            }

            input.Close();

            if (pic != null)
            {
                var image = new BitmapImage();
                var stream = new System.IO.MemoryStream(pic);

                // StreamSource has to be set between BeginInit and EndInit.
                image.BeginInit();
                image.StreamSource = stream;
                image.EndInit();

                result.picture = image;
            }

            if (info != null)
            {
                using (StringReader reader = new StringReader(info))
                {
                    string line;
                    // The first flag turns true after the name line; every later line, blank ones
                    // included, is appended to the description with a \n.
                    bool first = false;

                    while ((line = reader.ReadLine()) != null)
                    {
                        if(!first)
                        {
                            result.name = line.Trim();
                            first = true;
                        }
                        else
                        {
                            result.description += line + "\n";
                        }
                    }
                }
            }

            // Trim removes the final \n and blank lines at both ends: the text "Name\n\nText\n"
            // gives name "Name" and description "Text".
            result.description = result.description.Trim();

            return result;
        }

        #endregion
    }
}
