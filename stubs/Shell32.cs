// Stand-in for the COM reference to the Windows Shell (shell32.dll, "Microsoft Shell Controls And
// Automation"), whose interop assembly this build can't generate off Windows. It declares only the
// two interfaces that Common.UnZip casts to, with the shell's interface ids, so that on Windows the
// casts and calls reach the real Shell.Application object. Under Mono there is no Shell.Application,
// so UnZip returns false there.
using System.Runtime.InteropServices;

namespace Shell32
{
    /// <summary>
    /// A shell folder; a zip file opened through Shell.Application.NameSpace is one too.
    /// </summary>
    [ComImport]
    [Guid("BBCBDE60-C3FF-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Folder
    {
        /// <summary>The items of the folder
        /// </summary>
        [DispId(0x60020004)]
        FolderItems Items();

        /// <summary>Copy items into the folder; vOptions are the shell's copy flags
        /// </summary>
        [DispId(0x60020008)]
        void CopyHere(object vItem, object vOptions);
    }

    /// <summary>
    /// The items of a shell folder, handed on to Folder.CopyHere.
    /// </summary>
    [ComImport]
    [Guid("744129E0-CBE5-11CE-8350-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FolderItems
    {
    }
}
