/*
 * Declares a COM interface for a Windows Script Host shortcut. Callers read its full path and set
 * its description, target path and working directory through it, then call Save. Each member is
 * bound by a dispatch ID, and every string crosses the boundary as a BSTR.
 */
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// TypeIdentifier makes this an embedded interop type, which the runtime matches to the COM
    /// interface by this GUID. DefaultMember makes FullName the default property.
    /// </summary>
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), System.Runtime.InteropServices.TypeIdentifier, System.Reflection.DefaultMember("FullName")]
    public interface IWshShortcut
    {
        /// <summary>
        /// Only a getter is declared, so FullName is read-only here.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string FullName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(0)]
            get;
        }

        [System.Runtime.InteropServices.DispId(1001)]
        string Description
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1001)]
            get;
            // Each setter marks its string as In, so the value is marshalled to COM only and not
            // copied back.
            [System.Runtime.InteropServices.DispId(1001)]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In]
            set;
        }

        [System.Runtime.InteropServices.DispId(1005)]
        string TargetPath
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1005)]
            get;
            [System.Runtime.InteropServices.DispId(1005)]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In]
            set;
        }

        [System.Runtime.InteropServices.DispId(1007)]
        string WorkingDirectory
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.InteropServices.DispId(1007)]
            get;
            [System.Runtime.InteropServices.DispId(1007)]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr), System.Runtime.InteropServices.In]
            set;
        }

        /// <summary>
        /// Has no parameters or return value, so it reports failure only through a COM exception.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2001)]
        void Save();
    }
}
