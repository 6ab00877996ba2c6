/*
 * Holds translated texts in two places. One is a static dictionary filled from a language XML and
 * read by getString after key normalisation; the other is the application's language
 * ResourceDictionary, read by getResourceString on the UI thread. loadFromString adds to the
 * dictionary and throws on a repeated key, so clear has to run before a language with the same
 * keys is loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Xml;
using System.IO;

using STHControls.util;


namespace R3X_1_0_0.util
{
    public class StringResource
    {
        private static Dictionary<String, String> strings = new Dictionary<String, String>(500);

        public static void loadFromResource(String language)
        {
            loadFromString(ResourceUtil.getStringResource(typeof(StringResource), "res/lang/" + language + ".xml"));
        }

        public static void loadFromString(String xml)
        {
            try
            {
                using (var reader = XmlReader.Create(new StringReader(xml)))
                {
                    String name = "";
                    while (reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element: // The node is an element.
                                // Remembers the element's name attribute, and the next text node
                                // is stored under it. Whitespace between elements comes as
                                // Whitespace nodes, not Text, so it is not added.
                                name=reader.GetAttribute("name");
                                break;

                            case XmlNodeType.Text:
                                // Literal backslash-n sequences in the XML become real line
                                // breaks. An element without a name attribute, or a name already
                                // loaded, makes Add throw, which is logged and rethrown.
                                strings.Add(name, reader.Value.Replace("\\n", "\n"));
                                break;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Console.WriteLine("Error loading language xml: "+e.ToString());
                throw e;
            }
        }

        public static String getString(string res)
        {
            String result = "";
            try
            {
                // Per-mode and per-LED keys share one text: "mode2.pid.gain" becomes
                // "mode.pid.gain", "mode1.stear.trim" becomes "mode.trim", and
                // "system.led.4.color" becomes "system.led.color".
                var regex = new Regex(@"^mode\d+.");

                if (regex.IsMatch(res))
                {
                    res = Regex.Replace(res, @"^mode\d+", "mode");
                    if (res.StartsWith("mode.stear."))
                    {
                        res = "mode." + res.Substring("mode.stear.".Length);
                    }
                }

                var regex2 = new Regex(@"^system.led.\d+.");
                if (regex2.IsMatch(res))
                {
                    // "system.led." is eleven characters long, so searching from 12 skips at least
                    // the first index digit and finds the dot after the number, whether it has one
                    // digit or more.
                    res = "system.led" + res.Substring(res.IndexOf('.', 12)) ;
                }
                

                    // Unknown keys, and any exception during normalisation, give the empty string.
                    if (strings.ContainsKey(res))
                {
                    result = strings[res];
                }
            }
            catch
            {

            }
            return result;

        }

        /// <summary>The key of a configuration value's texts: its path without "easy." and without indices
        /// ("easy.mode.1.aileron.pid.gain": "mode.aileron.pid.gain", "easy.system.servo.3": "system.servo").</summary>
        public static String getKey(string path)
        {
            // The lookahead keeps the dot or end that follows an index, so only whole numeric
            // segments are removed: "a.12.b" gives "a.b", while "a.12x" stays as it is.
            return Regex.Replace(path, @"^easy\.|\.\d+(?=\.|$)", "");
        }

        public static void clear()
        {
            strings.Clear();
        }

        public static String getResourceString(string res)
        {
            if (String.IsNullOrEmpty(res))
            {
                return "";
            }

            Dispatcher d = null;
            if (DeviceInterface.DeviceManager!=null && DeviceInterface.DeviceManager.getMainWindow()!=null)
            {
                d = DeviceInterface.DeviceManager.getMainWindow().Dispatcher;
            }
            else
            if (Application.Current!=null)
            {
                d = Application.Current.Dispatcher;
            }

            if (d != null)
            {
                // On a thread other than the dispatcher's, the same call is re-run synchronously
                // on that thread, so the ResourceDictionary is only read there. The main window's
                // dispatcher is preferred over the application's.
                if (!d.CheckAccess())
                {
                    return d.Invoke(() => getResourceString(res));
                }
            }
            
            ResourceDictionary lang = DeviceInterface.LanguageDict;
            if (lang == null)
            {
                return "";
            }

            // Missing keys and non-string entries give the empty string.
            if (lang.Contains(res))
            {
                object result = lang[res];
                if (result is String)
                {
                    return (string)result;
                }
            }

            return "";
        }
    }
}
