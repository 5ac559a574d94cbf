/*
 * Declares the small set of COM interfaces the program needs to drive an ADO connection and read
 * an error's text. TypeIdentifier together with each Guid lets the runtime treat these
 * declarations as equivalent to the ADO library's own types, so the GUID and DispId values must
 * stay exactly as written. _Connection extends Connection15, which extends the empty _ADO.
 * _Connection redeclares ConnectionString with new so it keeps DispId 0 on the derived interface.
 */
namespace ADODB
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Description carries DispId 0, the dispatch value member, which matches the DefaultMember
    /// attribute; the interface exposes only this read-only text.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("00000500-0000-0010-8000-00AA006D2EA4"), DefaultMember("Description")]
    public interface Error
    {
        [DispId(0)]
        string Description { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

    [ComImport, Guid("00000534-0000-0010-8000-00AA006D2EA4"), TypeIdentifier]
    public interface _ADO
    {
    }

    /// <summary>
    /// ConnectionString uses DispId 0 here and again in _Connection, so a late-bound get or set of
    /// the default value reaches the same property.
    /// </summary>
    [ComImport, Guid("00000515-0000-0010-8000-00AA006D2EA4"), TypeIdentifier, DefaultMember("ConnectionString")]
    public interface Connection15 : _ADO
    {
        [DispId(0)]
        string ConnectionString { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    [ComImport, Guid("00000550-0000-0010-8000-00AA006D2EA4"), TypeIdentifier, DefaultMember("ConnectionString")]
    public interface _Connection : Connection15
    {
        [DispId(0)]
        new string ConnectionString { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        /// <summary>
        /// Close and Open are bound by DispId 5 and 10. Only ConnectionString, Close and Open can
        /// be called through this interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        void Close();
        [MethodImpl(MethodImplOptions.InternalCall), DispId(10)]
        void Open([In, MarshalAs(UnmanagedType.BStr)] string ConnectionString = "", [In, MarshalAs(UnmanagedType.BStr)] string UserID = "", [In, MarshalAs(UnmanagedType.BStr)] string Password = "", [In] int Options = -1);
    }
}
