/*
 * Wraps one shared IDeviceCommunication link behind a lazily created singleton, so every caller
 * sends and reads through the same device object. open stores the link and raises
 * ConnectionStateChanged, and close drops it and raises the event again. Both the send-and-receive
 * path and the read path call close(true) on their own when the link returns no message. The send,
 * read, close and getInstance methods are Synchronized, so one exchange runs at a time. dispose
 * closes and discards the singleton, and the next getInstance builds a fresh one with no link and
 * no event handlers.
 */
using Plugin.communication;
using Plugin.device;
using System;

namespace R3X_Dispatcher.communication
{
    public class R3XDevice
    {
        /// <summary>
        /// Shared instance. It is null until the first getInstance call and becomes null again
        /// after dispose.
        /// </summary>
        private static R3XDevice instance = null;

        /// <summary>
        /// Current link. Null means not connected, which connected() and every send and read method
        /// test before using it.
        /// </summary>
        private Plugin.device.IDeviceCommunication comDevice = null;

        private R3XDevice()
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static R3XDevice getInstance()
        {
            if (instance == null)
            {
                // Created on first request only. Synchronized on the static method keeps two
                // threads from each building their own instance.
                instance = new R3XDevice();
            }
            return instance;
        }

        public static void dispose(Boolean closeport)
        {
            if (instance != null)
            {
                instance.close(closeport);
            }
            instance = null;
        }

        public bool open(IDeviceCommunication device)
        {
            comDevice = device;

            // Applies the same value to the read and write timeouts. It must come after comDevice
            // is set, because setTimeout does nothing while comDevice is null.
            setTimeout(1000);

            if (ConnectionStateChanged != null)
            {
                ConnectionStateChanged(this, EventArgs.Empty);
            }

            return true;
        }

        public void setTimeout(int timeout)
        {
            if (comDevice != null)
            {
                comDevice.ReadTimeout = timeout;
                comDevice.WriteTimeout = timeout;
            }
        }

        public int getTimeout()
        {
            // Reads comDevice directly, so call this only while connected.
            return comDevice.ReadTimeout;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void close(Boolean closeport)
        {
            if (comDevice != null)
            {
                // Errors from closing the port are swallowed, so the link is still cleared and the
                // event still fires.
                try
                {
                    if (closeport)
                    {
                        comDevice.close();
                    }
                }
                catch
                {
                }
                comDevice = null;

                if (ConnectionStateChanged != null)
                {
                    ConnectionStateChanged(this, EventArgs.Empty);
                }
            }
        }

        public Boolean connected()
        {
            return comDevice != null;
        }

        public event EventHandler ConnectionStateChanged;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public Message sendMessageAndReceive(byte messageID, byte[] data = null)
        {
            if (comDevice == null)
            {
                return null;
            }
            Message message = comDevice.sendMessageAndReceive(messageID, data, true);
            if (message == null)
            {
                // A null reply is treated as a lost link: the port is closed and the link dropped.
                // After that, connected() is false and later calls return null until open is
                // called again.
                close(true);
            }
            return message;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public Boolean sendMessage(byte messageID, byte[] data = null)
        {
            if (comDevice == null)
            {
                return false;
            }
            // Unlike the receive paths, a failed send does not close the link.
            return comDevice.sendMessage(messageID, data);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public Message readMessage(Boolean retry = true)
        {
            if (comDevice == null)
            {
                return null;
            }
            Message message = comDevice.readMessage(retry);
            if (message == null)
            {
                close(true);
            }
            return message;
        }
    }
}
