/*
 * Declares the ADOX catalog collections and enums used to define tables, columns and keys through
 * COM. Each collection interface derives from the empty _Collection and exposes only Append, bound
 * by DispId 0x60030001. Enum values are passed straight into those Append calls, so they must keep
 * the numbers the type library defines. TypeIdentifier links each local type to the library's
 * type, by GUID for the interfaces and by library ID plus full name for the enums.
 */
namespace ADOX
{
    using ADODB;
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Members are not in numeric order and mix hexadecimal with decimal literals, so look up a
    /// value by name rather than by position.
    /// </summary>
    [TypeIdentifier("00000600-0000-0010-8000-00aa006d2ea4", "ADOX.DataTypeEnum")]
    public enum DataTypeEnum
    {
        adEmpty = 0,
        adTinyInt = 0x10,
        adSmallInt = 2,
        adInteger = 3,
        adBigInt = 20,
        adUnsignedTinyInt = 0x11,
        adUnsignedSmallInt = 0x12,
        adUnsignedInt = 0x13,
        adUnsignedBigInt = 0x15,
        adSingle = 4,
        adDouble = 5,
        adCurrency = 6,
        adDecimal = 14,
        adNumeric = 0x83,
        adBoolean = 11,
        adError = 10,
        adUserDefined = 0x84,
        adVariant = 12,
        adIDispatch = 9,
        adIUnknown = 13,
        adGUID = 0x48,
        adDate = 7,
        adDBDate = 0x85,
        adDBTime = 0x86,
        adDBTimeStamp = 0x87,
        adBSTR = 8,
        adChar = 0x81,
        adVarChar = 200,
        adLongVarChar = 0xc9,
        adWChar = 130,
        adVarWChar = 0xca,
        adLongVarWChar = 0xcb,
        adBinary = 0x80,
        adVarBinary = 0xcc,
        adLongVarBinary = 0xcd,
        adChapter = 0x88,
        adFileTime = 0x40,
        adPropVariant = 0x8a,
        adVarNumeric = 0x8b
    }

    /// <summary>
    /// Keys.Append uses adKeyPrimary when its Type argument is omitted.
    /// </summary>
    [TypeIdentifier("00000600-0000-0010-8000-00aa006d2ea4", "ADOX.KeyTypeEnum")]
    public enum KeyTypeEnum
    {
        adKeyPrimary = 1,
        adKeyForeign = 2,
        adKeyUnique = 3
    }

    [ComImport, TypeIdentifier, Guid("00000512-0000-0010-8000-00AA006D2EA4")]
    public interface _Collection
    {
    }

    /// <summary>
    /// Item is marshalled as a VARIANT through UnmanagedType.Struct, so the argument goes to COM as
    /// an object rather than as a typed table interface.
    /// </summary>
    [ComImport, DefaultMember("Item"), TypeIdentifier, Guid("00000611-0000-0010-8000-00AA006D2EA4")]
    public interface Tables : _Collection
    {
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030001)]
        void Append([In, MarshalAs(UnmanagedType.Struct)] object Item);
    }

    [DefaultMember("Item"), Guid("0000061D-0000-0010-8000-00AA006D2EA4"), TypeIdentifier, ComImport]
    public interface Columns : _Collection
    {
        /// <summary>
        /// Item is passed as a VARIANT; a call that omits Type and DefinedSize appends the column
        /// as adVarWChar with size 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030001)]
        void Append([In, MarshalAs(UnmanagedType.Struct)] object Item, [In] DataTypeEnum Type = DataTypeEnum.adVarWChar, [In] int DefinedSize = 0);
    }

    [DefaultMember("Item"), Guid("00000623-0000-0010-8000-00AA006D2EA4"), TypeIdentifier, ComImport]
    public interface Keys : _Collection
    {
        /// <summary>
        /// Type gets adKeyPrimary from DefaultParameterValue. Column is Optional with no default,
        /// so an omitted Column reaches COM as a missing argument, not as null. RelatedTable and
        /// RelatedColumn default to empty strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030001)]
        void Append([In, MarshalAs(UnmanagedType.Struct)] object Item, [In, Optional, DefaultParameterValue(KeyTypeEnum.adKeyPrimary)] KeyTypeEnum Type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Column, [In, MarshalAs(UnmanagedType.BStr)] string RelatedTable = "", [In, MarshalAs(UnmanagedType.BStr)] string RelatedColumn = "");
    }
}
