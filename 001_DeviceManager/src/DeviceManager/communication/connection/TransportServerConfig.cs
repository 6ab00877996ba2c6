/*
 * Reads transport server settings from an XML file whose root element is transportserver, with
 * url, username, password and port children. load returns null when the file does not exist;
 * otherwise it returns an instance. Any read or validation failure is logged and kept in
 * ErrorMessage, which makes Valid false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using STHLogging;

namespace DeviceManager.communication.connection {
    /// <summary>
    /// Represents the transport server configuration loaded from an XML file.
    /// </summary>
    public class TransportServerConfig {
        public static TransportServerConfig load(string filename) {
            if(!File.Exists(filename)) {
                return null;
            }

            var retval = new TransportServerConfig();
            try {
                var document = XDocument.Load(filename);
                var root = document.Element("transportserver");
                if(root == null) {
                    throw new InvalidDataException("Root element 'transportserver' is missing");
                }

                // url and username are trimmed but password is kept as written, so spaces around a
                // password are part of it.
                retval.Server = getRequiredValue(root, "url").Trim();
                retval.Username = getRequiredValue(root, "username").Trim();
                retval.Password = getRequiredValue(root, "password");

                var rawPort = getRequiredValue(root, "port");
                // NumberStyles.None rejects signs and surrounding spaces: "8080" passes, " 8080"
                // and "+8080" fail, and "0" or "70000" fail the range check.
                if(!int.TryParse(rawPort, NumberStyles.None, CultureInfo.InvariantCulture, out var port) || port < 1 || port > 65535) {
                    throw new InvalidDataException("Element 'port' must contain a value between 1 and 65535");
                }
                retval.Port = port;

                // The emptiness checks run after the port check, so a file with a bad port and an
                // empty url reports only the port.
                if(string.IsNullOrWhiteSpace(retval.Server)) {
                    throw new InvalidDataException("Element 'url' must not be empty");
                }
                if(string.IsNullOrWhiteSpace(retval.Username)) {
                    throw new InvalidDataException("Element 'username' must not be empty");
                }
                if(string.IsNullOrWhiteSpace(retval.Password)) {
                    throw new InvalidDataException("Element 'password' must not be empty");
                }
            }
            catch(Exception ex) {
                // Properties set before the failure keep their values; only Valid tells whether
                // the whole set was read.
                retval.ErrorMessage = ex.Message;
                Log.logError("Invalid transport server configuration '" + filename + "': " + ex.Message);
            }

            return retval;
        }

        private TransportServerConfig() {
        }

        private static string getRequiredValue(XElement root, string name) {
            var element = root.Element(name);
            if(element == null) {
                throw new InvalidDataException("Element '" + name + "' is missing");
            }
            // Returns the element's text content, so an element that is present but blank still
            // fails the checks in load.
            return element.Value;
        }

        public bool Valid => this.ErrorMessage == null;
        public string ErrorMessage { get; private set; }
        public string Server { get; private set; }
        public int Port { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }
    }
}
