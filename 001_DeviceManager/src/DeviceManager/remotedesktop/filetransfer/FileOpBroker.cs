using System.Collections.Concurrent;
using STHTransportServerControl;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;

namespace DeviceManager.remotedesktop.filetransfer {
    /// <summary>
    /// The parent side of the file broker: runs the file operations in the program dir through a child process of this
    /// exe (-filebroker=&lt;pipe&gt;, FileBrokerServer), elevated where the program dir is not writable.
    /// </summary>
    internal class FileOpBroker : IDisposable {
        internal const int CONNECT_TIMEOUT = 15000; // Milliseconds, as long as the broker waits for the pipe

        private readonly NamedPipeServerStream pipe;

        /// <summary>Opens the pipe; start() starts the broker process for it, waitForConnection() waits for the broker.</summary>
        public FileOpBroker(string pipeName) {
            PipeName = pipeName;
            // One instance allows only one broker to attach; asynchronous so waitForConnection can
            // give up at the timeout.
            pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        public string PipeName { get; }

        /// <summary>Starts this exe as the broker, as OnlineUpdate.UpdateManager.startUpdater starts the updater, and waits for it.</summary>
        public static FileOpBroker start() {
            // A new GUID per broker keeps pipe names of running instances apart.
            FileOpBroker broker = new FileOpBroker("DeviceManager.filebroker." + Guid.NewGuid().ToString("N"));
            try {
                string exe = Assembly.GetEntryAssembly().Location;
                Process proc = new Process();
                // UseShellExecute must be true for the runas verb to ask for elevation.
                proc.StartInfo.UseShellExecute = true;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.FileName = exe;
                proc.StartInfo.Arguments = "-filebroker=" + broker.PipeName;
                if(!OnlineUpdate.util.FileUtil.hasWritePermission(Path.GetDirectoryName(exe)))
                    proc.StartInfo.Verb = "runas";
                proc.Start();
                proc.Dispose(); // the broker runs on, only its handle is let go
                broker.waitForConnection();
            } catch {
                // The pipe is useless without a broker, so it is closed before rethrowing.
                broker.Dispose();
                throw;
            }
            return broker;
        }

        public void waitForConnection() {
            IAsyncResult connecting = pipe.BeginWaitForConnection(null, null);
            // Waits at most CONNECT_TIMEOUT, 15 s, for the broker to attach.
            if(!connecting.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT))
                throw new TimeoutException("The file broker did not connect");
            pipe.EndWaitForConnection(connecting);
        }

        /// <summary>Sends a request and returns the broker's response.</summary>
        public BrokerResponse send(BrokerRequest request) {
            // The lock keeps each request paired with its own response across threads.
            lock(pipe) {
                BrokerPipe.writeMessage(pipe, JsonConvert.SerializeObject(request));
                string json = BrokerPipe.readMessage(pipe);
                // A null message means the pipe closed before a response came.
                if(json == null)
                    throw new IOException("The file broker has ended");
                return JsonConvert.DeserializeObject<BrokerResponse>(json);
            }
        }

        /// <summary>Tells the broker to shut down and closes the pipe.</summary>
        public void Dispose() {
            try {
                // Shutdown is sent only if the broker is attached.
                if(pipe.IsConnected)
                    send(new BrokerRequest { Op = BrokerOp.Shutdown });
            } catch(IOException) {
                // the broker has gone already
            }
            pipe.Dispose();
        }
    }
}
