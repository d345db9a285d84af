/*
 * Declares a COM-imported view of the Windows Script Host shortcut object, through which managed
 * code reads the shortcut's full path and sets its description and target. Each member has a
 * dispatch ID and is marked InternalCall, so calls go straight to the COM object. Strings cross
 * the boundary as BSTR in both directions. Property changes take effect on disk only when Save is
 * called after setting them.
 */
using System.Runtime.InteropServices;
namespace IWshRuntimeLibrary
{
    #pragma warning disable 108, 114, 1591

    /// <summary>
    /// The runtime binds this interface to the COM object by this GUID, so it must stay as given
    /// for casts to the interface to succeed.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]

    [System.Runtime.InteropServices.ComImport()]

    [System.Reflection.DefaultMemberAttribute("FullName")]

    public interface IWshShortcut {

        /// <summary>
        /// Dispatch ID 0 marks the default member, matching the DefaultMember attribute above; only
        /// a getter is declared, so the path is read-only here.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        string FullName { [System.Runtime.InteropServices.DispIdAttribute(0)]
                          [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
                          [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
                          get; }

        [System.Runtime.InteropServices.DispIdAttribute(1001)]
        string Description { [System.Runtime.InteropServices.DispIdAttribute(1001)]
                          [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
                          [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
                          get; [System.Runtime.InteropServices.DispIdAttribute(1001)]
                          [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
                          [param: System.Runtime.InteropServices.InAttribute()]
                          [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
                          set; }

        /// <summary>
        /// Set this before Save so that the saved shortcut points at the intended target.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1005)]
        string TargetPath { [System.Runtime.InteropServices.DispIdAttribute(1005)]
                                      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
                                      [return: MarshalAs(UnmanagedType.BStr)]
                                      get; [System.Runtime.InteropServices.DispIdAttribute(1005)]
                                      [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
                                      [param: System.Runtime.InteropServices.InAttribute()]
                                      [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
                                      set; }

        /// <summary>
        /// Has no managed body; the call is forwarded to the COM object, which writes the shortcut
        /// using the current property values.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2001)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        void Save();
    }

    #pragma warning restore 108, 114, 1591
}
