/*
 * Loads a saved DirectShow filter graph (.grf) into a graph builder. The file is a COM
 * structured-storage compound file. LoadGraphFile checks that it is one, opens it read-only, opens
 * the ActiveMovieGraph stream inside it and hands that stream to the builder's
 * IPersistStream.Load. The IStorage interface and the ole32 imports declared here supply the
 * storage calls.
 */
using DirectShowLib;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ValneVio.Video
{
    public partial class GRFFileUtils
    {
        /// <summary>
        /// The Guid is the interface ID that COM uses when casting to this interface. Because the
        /// interface is IUnknown-based, its methods must stay in the native vtable order;
        /// reordering or removing one would make calls land on the wrong native method.
        /// </summary>
        [Guid("0000000b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IStorage
        {
            /// <summary>
            /// PreserveSig makes each method return its HRESULT as an int instead of throwing, so
            /// callers test the value themselves; a negative value means failure.
            /// </summary>
            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int CreateStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] StorageFlags grfMode, [In] int reserved1, [In] int reserved2, out IStream ppstm);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IntPtr reserved1, [In] StorageFlags grfMode, [In] int reserved2, out IStream ppstm);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int CreateStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] StorageFlags grfMode, [In] int reserved1, [In] int reserved2, out IStorage ppstg);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int OpenStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IStorage pstgPriority, [In] StorageFlags grfMode, [In] int reserved1, [In] int reserved2, out IStorage ppstg);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int CopyTo([In] int ciidExclude, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] Guid[] rgiidExclude, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] string[] rgpszExclude, [In] IStorage pstgDest);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int MoveElementTo([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IStorage pstgDest, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, [In] StorageFlags grfFlags);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int Commit([In] CommitFlags grfCommitFlags);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int Revert();

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int EnumElements([In] int reserved1, [In] IntPtr reserved2, [In] int reserved3, [MarshalAs(UnmanagedType.Interface)] out object enumerator);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int DestroyElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int RenameElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int SetElementTimes([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] System.Runtime.InteropServices.ComTypes.FILETIME pctime, [In] System.Runtime.InteropServices.ComTypes.FILETIME patime, [In] System.Runtime.InteropServices.ComTypes.FILETIME pmtime);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int SetClass([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsid);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int SetStateBits([In] int grfStateBits, [In] int grfMask);

            [return: MarshalAs(UnmanagedType.I4)]
            [PreserveSig]
            int Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pStatStg, [In] int grfStatFlag);
        }

        /// <summary>
        /// Non-instantiable holder for the ole32 structured-storage functions; CharSet.Unicode with
        /// ExactSpelling binds these wide-character exports by their exact names.
        /// </summary>
        internal sealed class StorageNative
        {
            private StorageNative()
            {
            }

            [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern int StgCreateDocfile([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] StorageFlags grfMode, [In] int reserved, out IStorage ppstgOpen);

            [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern int StgIsStorageFile([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

            [DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern int StgOpenStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IStorage pstgPriority, [In] StorageFlags grfMode, [In] IntPtr snbExclude, [In] int reserved, out IStorage ppstgOpen);
        }

        public static bool LoadGraphFile(IGraphBuilder graphBuilder, string fileName)
        {
            IStorage storage = null;
            IStream stream = null;

            try
            {
                // StgIsStorageFile returns S_OK (0) only for a structured-storage file; S_FALSE or
                // an error code makes the method return false before anything is opened.
                int hr = StorageNative.StgIsStorageFile(fileName);
                if (hr != 0)
                {
                    return false;
                }

                // ThrowExceptionForHR turns a failing HRESULT into an exception, which the catch
                // below converts to false. A transacted read with ShareDenyWrite lets other
                // readers open the file but keeps writers out while it is loaded.
                Marshal.ThrowExceptionForHR(StorageNative.StgOpenStorage(fileName, null, StorageFlags.Transacted | StorageFlags.Read | StorageFlags.ShareDenyWrite, IntPtr.Zero, 0, out storage));

                // Streams inside a storage must be opened with ShareExclusive, and the reserved
                // arguments are passed as zero. A non-negative HRESULT is a success code, so the
                // graph is read only when the stream opened.
                hr = storage.OpenStream("ActiveMovieGraph", IntPtr.Zero, StorageFlags.Read | StorageFlags.ShareExclusive, 0, out stream);
                if (hr >= 0)
                {
                    // If the builder does not implement IPersistStream, the as-cast yields null,
                    // and the resulting exception also ends in false.
                    Marshal.ThrowExceptionForHR((graphBuilder as IPersistStream).Load(stream));
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on every path, including the early return, and releases the stream before
                // the storage that contains it.
                if (stream != null)
                {
                    Marshal.ReleaseComObject(stream);
                }

                if (storage != null)
                {
                    Marshal.ReleaseComObject(storage);
                }
            }

            return true;
        }
    }
}
