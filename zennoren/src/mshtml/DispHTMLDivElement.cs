/*
 * Exposes an MSHTML div element to managed code as a late-bound COM interface: className, id and
 * removeNode are dispatched through IDispatch by their DISPIDs, and strings are marshaled as BSTR.
 * TypeIdentifier marks it as an embedded interop type, matched to the real interface by its GUID.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("3050F50C-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeIdentifier]
    public interface DispHTMLDivElement
    {
        [DispId(-2147417111)]
        string className
        {
            [DispId(-2147417111), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
            [DispId(-2147417111), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(-2147417110)]
        string id
        {
            [DispId(-2147417110), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
            [DispId(-2147417110), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// fDeep defaults to false, and the removed node comes back as an IHTMLDOMNode COM
        /// interface.
        /// </summary>
        [DispId(-2147417046)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IHTMLDOMNode removeNode([In] bool fDeep = false);
    }
}
