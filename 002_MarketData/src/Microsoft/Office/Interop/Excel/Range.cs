/*
 * Declares a COM interop view of Excel's Range interface, reached late-bound through IDispatch and
 * marked as a type identifier for type equivalence; it exposes only enumeration and the default
 * indexer.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

#pragma warning disable 1591


    namespace Microsoft.Office.Interop.Excel
    {
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier, Guid("00020846-0000-0000-C000-000000000046")]
        public interface Range : IEnumerable
        {
            /// <summary>
            /// DispId 0 is the COM default member, so this indexer maps to Range's default
            /// property; both indexes are marshalled as optional VARIANTs.
            /// </summary>
            [DispId(0), IndexerName("_Default")]
            object this[[In, Optional, MarshalAs(UnmanagedType.Struct)] object RowIndex, [In, Optional, MarshalAs(UnmanagedType.Struct)] object ColumnIndex]
            {
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0)]
                [return: MarshalAs(UnmanagedType.Struct)]
                get;
                [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(0)]
                [param: In, Optional, MarshalAs(UnmanagedType.Struct)]
                set;
            }
        }

    }
#pragma warning restore 1591
