using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace R3X_Dispatcher.component
{
    /// <summary>
    /// Datenobjekt fuer den Drag-out zum Windows-Explorer: beschreibt Dateien und Ordner, die es
    /// (noch) nicht lokal gibt (CFSTR_FILEDESCRIPTORW), und liefert den Inhalt einer Datei erst,
    /// wenn der Explorer ihn abholt (CFSTR_FILECONTENTS als IStream, geschrieben vom Callback).
    /// Mit IAsyncOperation darf der Explorer die Uebertragung nach dem Absetzen asynchron ausfuehren.
    /// </summary>
    public class VirtualFileDataObject : ComIDataObject, VirtualFileDataObject.IAsyncOperation
    {
        [ComImport, Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAsyncOperation
        {
            void SetAsyncMode([MarshalAs(UnmanagedType.Bool)] bool doOpAsync);
            void GetAsyncMode([MarshalAs(UnmanagedType.Bool)] out bool isOpAsync);
            void StartOperation(IntPtr reserved);
            void InOperation([MarshalAs(UnmanagedType.Bool)] out bool inAsyncOp);
            void EndOperation(int result, IntPtr reserved, uint effects);
        }

        [ComImport, Guid("00000121-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IDropSource
        {
            [PreserveSig] int QueryContinueDrag([MarshalAs(UnmanagedType.Bool)] bool escapePressed, int keyState);
            [PreserveSig] int GiveFeedback(int effect);
        }

        private class FileEntry
        {
            public string Path;
            public bool IsDirectory;
            public long Size;
            public Func<Stream, bool> WriteContents;
        }

        private const int S_OK = 0;
        private const int DATA_S_SAMEFORMATETC = 0x00040130;
        private const int DRAGDROP_S_DROP = 0x00040100;
        private const int DRAGDROP_S_CANCEL = 0x00040101;
        private const int DRAGDROP_S_USEDEFAULTCURSORS = 0x00040102;
        private const int DV_E_FORMATETC = unchecked((int)0x80040064);
        private const int OLE_E_ADVISENOTSUPPORTED = unchecked((int)0x80040003);
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int FD_ATTRIBUTES = 0x4, FD_FILESIZE = 0x40, FD_PROGRESSUI = 0x4000;
        private const int FILE_ATTRIBUTE_DIRECTORY = 0x10, FILE_ATTRIBUTE_NORMAL = 0x80;
        private const int FILEDESCRIPTORW_SIZE = 592, FILENAME_OFFSET = 72, MAX_PATH = 260;

        private static readonly short CF_FILEDESCRIPTORW = (short)DataFormats.GetDataFormat("FileGroupDescriptorW").Id;
        private static readonly short CF_FILECONTENTS = (short)DataFormats.GetDataFormat("FileContents").Id;

        private readonly List<FileEntry> files = new List<FileEntry>();
        private volatile bool asyncMode = true;
        private volatile bool inOperation;
        private volatile bool transferStarted;
        private volatile bool transferFailed;

        /// <summary>der Explorer hat die asynchrone Uebertragung begonnen (StartOperation)</summary>
        public event Action AsyncOperationStarted;

        /// <summary>der Explorer hat die asynchrone Uebertragung beendet; true, wenn alle Dateien uebertragen wurden</summary>
        public event Action<bool> AsyncOperationEnded;

        /// <summary>der Explorer hat mindestens einen Dateiinhalt abgeholt</summary>
        public bool ContentTransferStarted { get { return transferStarted; } }

        /// <summary>alle abgeholten Dateiinhalte wurden fehlerfrei geschrieben</summary>
        public bool ContentTransferSucceeded { get { return transferStarted && !transferFailed; } }

        /// <summary>
        /// fuegt eine Datei oder einen Ordner hinzu
        /// </summary>
        /// <param name="relativePath">Pfad am Ziel, Ordner durch '\' getrennt</param>
        /// <param name="isDirectory">Ordnereintrag (ohne Inhalt)</param>
        /// <param name="size">Dateigroesse in Bytes</param>
        /// <param name="writeContents">schreibt den Dateiinhalt in den Stream, true bei Erfolg</param>
        public void AddFile(string relativePath, bool isDirectory, long size, Func<Stream, bool> writeContents)
        {
            files.Add(new FileEntry { Path = relativePath, IsDirectory = isDirectory, Size = size, WriteContents = writeContents });
        }

        /// <summary>
        /// startet den modalen Drag-Vorgang (ole32 DoDragDrop) im UI-Thread
        /// </summary>
        /// <returns>der Effekt des Absetzens, None bei Abbruch</returns>
        public static DragDropEffects DoDragDrop(VirtualFileDataObject data, DragDropEffects allowed)
        {
            int effect;
            int result = DoDragDrop(data, new DropSource(), (int)allowed, out effect);
            return result == DRAGDROP_S_DROP ? (DragDropEffects)effect : DragDropEffects.None;
        }

        #region IDataObject

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            medium = new STGMEDIUM();
            if (format.cfFormat == CF_FILEDESCRIPTORW && (format.tymed & TYMED.TYMED_HGLOBAL) != 0)
            {
                byte[] descriptor = createFileGroupDescriptor();
                medium.tymed = TYMED.TYMED_HGLOBAL;
                medium.unionmember = Marshal.AllocHGlobal(descriptor.Length);
                Marshal.Copy(descriptor, 0, medium.unionmember, descriptor.Length);
            }
            else if (format.cfFormat == CF_FILECONTENTS && (format.tymed & TYMED.TYMED_ISTREAM) != 0
                && format.lindex >= 0 && format.lindex < files.Count && !files[format.lindex].IsDirectory)
            {
                medium.tymed = TYMED.TYMED_ISTREAM;
                medium.unionmember = Marshal.GetComInterfaceForObject(createContentStream(files[format.lindex]), typeof(IStream));
            }
            else
            {
                Marshal.ThrowExceptionForHR(DV_E_FORMATETC);
            }
        }

        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
        {
            Marshal.ThrowExceptionForHR(E_NOTIMPL);
        }

        public int QueryGetData(ref FORMATETC format)
        {
            foreach (FORMATETC supported in formats())
            {
                if (format.cfFormat == supported.cfFormat && (format.tymed & supported.tymed) != 0 && format.dwAspect == DVASPECT.DVASPECT_CONTENT)
                {
                    return S_OK;
                }
            }
            return DV_E_FORMATETC;
        }

        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
        {
            formatOut = formatIn;
            formatOut.ptd = IntPtr.Zero;
            return DATA_S_SAMEFORMATETC;
        }

        /// <summary>
        /// nimmt die Rueckmeldungen des Explorers an (z. B. CFSTR_PERFORMEDDROPEFFECT); sie werden nicht gebraucht
        /// </summary>
        public void SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
        {
            if (release)
            {
                ReleaseStgMedium(ref medium);
            }
        }

        public IEnumFORMATETC EnumFormatEtc(DATADIR direction)
        {
            if (direction != DATADIR.DATADIR_GET)
            {
                Marshal.ThrowExceptionForHR(E_NOTIMPL);
            }
            FORMATETC[] supported = formats();
            IEnumFORMATETC enumerator;
            Marshal.ThrowExceptionForHR(SHCreateStdEnumFmtEtc(supported.Length, supported, out enumerator));
            return enumerator;
        }

        public int DAdvise(ref FORMATETC format, ADVF advf, IAdviseSink adviseSink, out int connection)
        {
            connection = 0;
            return OLE_E_ADVISENOTSUPPORTED;
        }

        public void DUnadvise(int connection)
        {
            Marshal.ThrowExceptionForHR(OLE_E_ADVISENOTSUPPORTED);
        }

        public int EnumDAdvise(out IEnumSTATDATA enumAdvise)
        {
            enumAdvise = null;
            return OLE_E_ADVISENOTSUPPORTED;
        }

        #endregion

        #region IAsyncOperation

        public void SetAsyncMode(bool doOpAsync)
        {
            asyncMode = doOpAsync;
        }

        public void GetAsyncMode(out bool isOpAsync)
        {
            isOpAsync = asyncMode;
        }

        public void StartOperation(IntPtr reserved)
        {
            inOperation = true;
            AsyncOperationStarted?.Invoke();
        }

        public void InOperation(out bool inAsyncOp)
        {
            inAsyncOp = inOperation;
        }

        public void EndOperation(int result, IntPtr reserved, uint effects)
        {
            inOperation = false;
            AsyncOperationEnded?.Invoke(result >= 0 && !transferFailed);
        }

        #endregion

        private static FORMATETC[] formats()
        {
            return new FORMATETC[]
            {
                new FORMATETC { cfFormat = CF_FILEDESCRIPTORW, dwAspect = DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = TYMED.TYMED_HGLOBAL },
                new FORMATETC { cfFormat = CF_FILECONTENTS, dwAspect = DVASPECT.DVASPECT_CONTENT, lindex = -1, tymed = TYMED.TYMED_ISTREAM }
            };
        }

        /// <summary>
        /// FILEGROUPDESCRIPTORW: Anzahl, dann je Eintrag ein FILEDESCRIPTORW mit Attributen, Groesse und Namen
        /// </summary>
        private byte[] createFileGroupDescriptor()
        {
            byte[] buffer = new byte[4 + files.Count * FILEDESCRIPTORW_SIZE];
            BitConverter.GetBytes(files.Count).CopyTo(buffer, 0);
            for (int i = 0; i < files.Count; i++)
            {
                int position = 4 + i * FILEDESCRIPTORW_SIZE;
                FileEntry file = files[i];
                BitConverter.GetBytes(FD_ATTRIBUTES | FD_FILESIZE | FD_PROGRESSUI).CopyTo(buffer, position);
                BitConverter.GetBytes(file.IsDirectory ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL).CopyTo(buffer, position + 36);
                BitConverter.GetBytes((uint)(file.Size >> 32)).CopyTo(buffer, position + 64);
                BitConverter.GetBytes((uint)(file.Size & 0xFFFFFFFF)).CopyTo(buffer, position + 68);
                string name = file.Path.Length < MAX_PATH ? file.Path : file.Path.Substring(0, MAX_PATH - 1);
                Encoding.Unicode.GetBytes(name).CopyTo(buffer, position + FILENAME_OFFSET);
            }
            return buffer;
        }

        /// <summary>
        /// laesst den Callback den Dateiinhalt schreiben, sobald der Explorer ihn abholt, und gibt ihn als IStream weiter
        /// </summary>
        private IStream createContentStream(FileEntry file)
        {
            transferStarted = true;
            byte[] content = new byte[0];
            if (file.WriteContents != null)
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    if (!file.WriteContents(memory))
                    {
                        transferFailed = true;
                        Marshal.ThrowExceptionForHR(E_FAIL);
                    }
                    content = memory.ToArray();
                }
            }
            IStream stream;
            Marshal.ThrowExceptionForHR(CreateStreamOnHGlobal(IntPtr.Zero, true, out stream));
            stream.Write(content, content.Length, IntPtr.Zero);
            stream.Seek(0, 0, IntPtr.Zero);
            return stream;
        }

        private class DropSource : IDropSource
        {
            public int QueryContinueDrag(bool escapePressed, int keyState)
            {
                if (escapePressed) return DRAGDROP_S_CANCEL;
                return (keyState & 0x1) == 0 ? DRAGDROP_S_DROP : S_OK; // MK_LBUTTON losgelassen: absetzen
            }

            public int GiveFeedback(int effect)
            {
                return DRAGDROP_S_USEDEFAULTCURSORS;
            }
        }

        [DllImport("ole32.dll")]
        private static extern int DoDragDrop(ComIDataObject dataObject, IDropSource dropSource, int okEffects, out int effect);

        [DllImport("ole32.dll")]
        private static extern int CreateStreamOnHGlobal(IntPtr hGlobal, [MarshalAs(UnmanagedType.Bool)] bool deleteOnRelease, out IStream stream);

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM medium);

        [DllImport("shell32.dll")]
        private static extern int SHCreateStdEnumFmtEtc(int count, [MarshalAs(UnmanagedType.LPArray)] FORMATETC[] formats, out IEnumFORMATETC enumerator);
    }
}
