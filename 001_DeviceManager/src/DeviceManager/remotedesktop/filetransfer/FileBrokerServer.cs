using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;

namespace DeviceManager.remotedesktop.filetransfer {
    /// <summary>
    /// Entry point for the file-transfer broker process.
    /// Connects to the named pipe, accepts JSON commands and executes
    /// them strictly inside the program directory.
    /// </summary>
    internal static class FileBrokerServer {
        public static void run(string pipeName) {
            string root = getProgramRoot();
            var uploads = new Dictionary<string, BinaryWriter>();
            try {
                using(NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut)) {
                    pipe.Connect(FileOpBroker.CONNECT_TIMEOUT);
                    while(true) {
                        string json = BrokerPipe.readMessage(pipe);
                        if(json == null) {
                            break;
                        }
                        BrokerRequest request = JsonConvert.DeserializeObject<BrokerRequest>(json);
                        // Every reply starts as a failure. Any case that matches nothing leaves it
                        // false, such as a Delete of a missing path or a chunk for an unknown Id.
                        BrokerResponse response = new BrokerResponse { Success = false };
                        // Shutdown is acknowledged before the loop ends, so the client gets a
                        // reply.
                        if(request.Op == BrokerOp.Shutdown) {
                            response.Success = true;
                            BrokerPipe.writeMessage(pipe, JsonConvert.SerializeObject(response));
                            break;
                        }
                        // An exception fails only this request. Its message is returned and the
                        // loop keeps serving.
                        try {
                            execute(request, root, uploads, response);
                        } catch(Exception ex) {
                            response.Success = false;
                            response.Message = ex.Message;
                        }
                        BrokerPipe.writeMessage(pipe, JsonConvert.SerializeObject(response));
                    }
                }
            } catch {
                // Pipe connection failed or broken; nothing left to do.
            } finally {
                // Uploads never marked Finished are closed here however the session ends.
                foreach(var writer in uploads.Values) {
                    try { writer.Close(); } catch { }
                }
            }
        }

        internal static void execute(BrokerRequest request, string root, Dictionary<string, BinaryWriter> uploads, BrokerResponse response) {
            switch(request.Op) {
                case BrokerOp.CreateFolder: {
                    string path = confine(root, request.Path);
                    Directory.CreateDirectory(path);
                    response.Success = Directory.Exists(path);
                    break;
                }
                case BrokerOp.Delete: {
                    string path = confine(root, request.Path);
                    if(Directory.Exists(path)) {
                        Directory.Delete(path, true);
                        response.Success = !Directory.Exists(path);
                    } else if(File.Exists(path)) {
                        File.Delete(path);
                        response.Success = !File.Exists(path);
                    }
                    break;
                }
                case BrokerOp.Rename: {
                    string source = confine(root, request.Path);
                    // Both ends are confined, so a rename cannot move anything out of the root.
                    string target = confine(root, request.Path2);
                    if(Directory.Exists(source)) {
                        Directory.Move(source, target);
                        response.Success = true;
                    } else if(File.Exists(source)) {
                        File.Move(source, target);
                        response.Success = true;
                    }
                    break;
                }
                case BrokerOp.UploadInit: {
                    string path = confine(root, request.Path);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Reusing an Id closes the earlier writer first, so its file handle is
                    // released before the new stream replaces it.
                    if(uploads.ContainsKey(request.Id)) {
                        try { uploads[request.Id].Close(); } catch { }
                        uploads.Remove(request.Id);
                    }
                    // FileMode.Create truncates an existing file, so each init starts the upload
                    // from empty.
                    FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
                    uploads[request.Id] = new BinaryWriter(fs);
                    response.Success = true;
                    break;
                }
                case BrokerOp.UploadChunk: {
                    BinaryWriter writer;
                    if(uploads.TryGetValue(request.Id, out writer)) {
                        if(!string.IsNullOrEmpty(request.DataBase64)) {
                            byte[] data = Convert.FromBase64String(request.DataBase64);
                            writer.Write(data, 0, data.Length);
                            writer.Flush();
                        }
                        // A chunk can carry data and Finished together. Its data is written before
                        // the writer is closed.
                        if(request.Finished) {
                            writer.Flush();
                            writer.Close();
                            uploads.Remove(request.Id);
                        }
                        response.Success = true;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Defense in depth: only paths inside the program directory are accepted.
        /// </summary>
        private static string confine(string root, string requestedPath) {
            string fullPath = Path.GetFullPath(requestedPath);
            string fullRoot = Path.GetFullPath(root);
            // The trailing separator keeps a sibling such as "app2" from matching a root of "app"
            // by plain prefix.
            if(!fullRoot.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                fullRoot += Path.DirectorySeparatorChar;
            }
            // The separator is appended to the path so that the root itself passes. The
            // case-insensitive prefix test then accepts only the root and what lies below it.
            if(!(fullPath + Path.DirectorySeparatorChar).StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase)) {
                throw new UnauthorizedAccessException("Path outside the program directory is not allowed");
            }
            return fullPath;
        }

        private static string getProgramRoot() {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }
    }
}
