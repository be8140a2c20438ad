/*
 * Declares platform-invoke entry points into the native R2PApi10.dll, plus two managed wrappers
 * that convert its dates. Several calls take no handle and rely on state held inside the library.
 * ConnectBin with an ini path comes first, then LoginUser, then ConnectDaneX with a firm id. After
 * that, tables and queries are opened and addressed through the Int32 handles they return. Failure
 * shows as false or zero, and the text is fetched afterwards with GetLastError. R2PAPICommon
 * follows this order and closes with LogoffUser and then CloseAllTables.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ePracownik_out.R2Platnik
{
    internal static class R2PAPI
    {
        /// <summary>
        /// Only a file name is given, so the runtime finds the library through its normal native
        /// search paths. Every declaration below binds to it.
        /// </summary>
        private const string path = "R2PApi10.dll";

        /// <summary>
        /// MarshalAs I1 makes the marshaller read the result as a single byte instead of the
        /// default 4-byte Win32 BOOL. CharSet.Unicode sends the path as UTF-16.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "ConnectBin")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConnectBin(string IniPath);

        /// <summary>
        /// Copies the latest error text into Value. The caller sets its capacity before the call,
        /// and the native side gets a buffer only that large. R2PAPICommon allocates 16384
        /// characters.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetLastError")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetLastError(StringBuilder Value);

        /// <summary>
        /// Returns an int rather than a bool, and R2PAPICommon treats 0 as a failed login.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "LoginUser")]
        public static extern int LoginUser(string UserName, string UserPassword);

        [DllImport(path, EntryPoint = "LoginUserAsProgram")]
        public static extern int LoginUserAsProgram();

        /// <summary>
        /// Takes the same user name that was passed to LoginUser.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "LogoffUser")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool LogoffUser(string UserName);

        /// <summary>
        /// Takes a firm id, which R2PAPICommon reads from the X_I field of the FIRMY table.
        /// </summary>
        [DllImport(path, EntryPoint = "ConnectDaneX")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConnectDaneX(Int32 FirmIde);

        /// <summary>
        /// Returns the table handle that the Table* and field calls take. R2PAPICommon treats 0 as
        /// failure. DisableAfterOpen is false when omitted in C#.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "OpenTable")]
        public static extern Int32 OpenTable(string TableName, bool DisableAfterOpen = false);

        /// <summary>
        /// Works like OpenTable with an added Filter. DisableAfterOpen has no default here, so all
        /// three arguments must be given.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "OpenTableEx")]
        public static extern Int32 OpenTableEx(string TableName, bool DisableAfterOpen, string Filter);

        /// <summary>
        /// Releases a single handle.
        /// </summary>
        [DllImport(path, EntryPoint = "TableClose")]
        public static extern void TableClose(Int32 Handle);

        /// <summary>
        /// Takes no handle and closes every table the library has open. R2PAPICommon uses it
        /// instead of closing FIRMY itself, after LogoffUser, on each failure that follows a
        /// successful login and in CloseConnections.
        /// </summary>
        [DllImport(path, EntryPoint = "CloseAllTables")]
        public static extern void CloseAllTables();

        [DllImport(path, EntryPoint = "TableRecordCount")]
        public static extern Int32 TableRecordCount(Int32 Handle);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "TableOrder")]
        public static extern bool TableOrder(Int32 Handle, string IndexFieldNames);

        /// <summary>
        /// Moves the handle's cursor to the first record. R2PAPICommon calls it before reading
        /// fields and before its EOF-driven TableNext loop.
        /// </summary>
        [DllImport(path, EntryPoint = "TableFirst")]
        public static extern void TableFirst(Int32 Handle);

        /// <summary>
        /// TableLast, TableNext and TablePrior move the same per-handle cursor, and the field
        /// readers then see the record it rests on.
        /// </summary>
        [DllImport(path, EntryPoint = "TableLast")]
        public static extern void TableLast(Int32 Handle);

        [DllImport(path, EntryPoint = "TableNext")]
        public static extern void TableNext(Int32 Handle);


        [DllImport(path, EntryPoint = "TablePrior")]
        public static extern void TablePrior(Int32 Handle);

        [DllImport(path, EntryPoint = "TableBOF")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableBOF(Int32 Handle);

        /// <summary>
        /// Ends the loop in OpenConnections: testing TableEOF and then calling TableNext visits
        /// each FIRMY record once.
        /// </summary>
        [DllImport(path, EntryPoint = "TableEOF")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableEOF(Int32 Handle);

        /// <summary>
        /// KeyValues crosses as a VARIANT (Mono marshals an object only with UnmanagedType.Struct).
        /// Several keys are passed as one ';'-joined string, since an object[] does not marshal.
        /// </summary>
        [DllImport(path, EntryPoint = "TableLocate", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableLocate(Int32 Handle, string KeyFields, [MarshalAs(UnmanagedType.Struct)] object KeyValues, bool Ref = false);

        [DllImport(path, EntryPoint = "TableRecNo")]
        public static extern Int32 TableRecNo(Int32 Handle);

        [DllImport(path, EntryPoint = "TableSelectedRecord")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableSelectedRecord(Int32 Handle);

        [DllImport(path, EntryPoint = "TableInsert")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableInsert(Int32 Handle);

        [DllImport(path, EntryPoint = "TableEdit")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableEdit(Int32 Handle);


        [DllImport(path, EntryPoint = "TablePost")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TablePost(Int32 Handle);

        [DllImport(path, EntryPoint = "TableCancel")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableCancel(Int32 Handle);

        [DllImport(path, EntryPoint = "TableDelete")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableDelete(Int32 Handle);

        [DllImport(path, EntryPoint = "TableState")]
        public static extern Int32 TableState(Int32 Handle);

        [DllImport(path, EntryPoint = "TableDisableEvents")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableDisableEvents(Int32 Handle, bool Value);

        [DllImport(path, EntryPoint = "TableDisableMasterDetail")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool TableDisableMasterDetail(Int32 Handle, bool Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableDBName")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTableDBName(Int32 Handle, StringBuilder Value);

        /// <summary>
        /// Unlike GetTableDBName, this returns no flag, so only the buffer contents show the
        /// outcome.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableSQL")]
        public static extern void GetTableSQL(Int32 Handle, StringBuilder Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "TableSetParam")]
        public static extern void TableSetParam(Int32 Handle, Int32 Param, object Value);

        [DllImport(path, EntryPoint = "TableRequery")]
        public static extern void TableRequery(Int32 Handle);

        /// <summary>
        /// Lookups and Force are false when omitted.
        /// </summary>
        [DllImport(path, EntryPoint = "TableRefresh")]
        public static extern void TableRefresh(Int32 Handle, bool Lookups = false, bool Force = false);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldName")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTableFieldName(Int32 Handle, string DisplName, StringBuilder Value);

        /// <summary>
        /// Returns an int handle for the result of Sql. QueryClose, declared next, takes that
        /// handle to release it.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "OpenQuery")]
        public static extern int OpenQuery(string Sql, bool Bin = false);


        /// <summary>
        /// Returns an Int32, unlike TableClose, which returns nothing.
        /// </summary>
        [DllImport(path, EntryPoint = "QueryClose")]
        public static extern Int32 QueryClose(Int32 Handle);

        /// <summary>
        /// Field calls name a column on the handle's current record. This reader fills a
        /// caller-sized buffer and returns a one-byte success flag.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldAsString")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTableFieldAsString(Int32 Handle, string Name, StringBuilder Value);

        /// <summary>
        /// Returns the value directly, so no failure flag comes back. OpenConnections passes the
        /// X_I value it reads straight into ConnectDaneX.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldAsInteger")]
        public static extern Int32 GetTableFieldAsInteger(Int32 Handle, string Name);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldAsBoolean")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTableFieldAsBoolean(Int32 Handle, string Name);

        /// <summary>
        /// Private because the raw result is an OLE Automation date as a double. Callers use
        /// GetTableFieldAsDate at the end of the class, which converts it.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldAsDate")]
        private static extern double _GetTableFieldAsDate(Int32 Handle, string Name);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldAsFloat")]
        public static extern double GetTableFieldAsFloat(Int32 Handle, string Name);

        /// <summary>
        /// Buffer is unmanaged memory and no length is passed. The caller allocates memory large
        /// enough for the field, passes it in and frees it afterwards.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldAsBytes")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTableFieldAsBytes(Int32 Handle, string Name, IntPtr Buffer);

        /// <summary>
        /// Setters take the value directly and return a one-byte success flag. Names and string
        /// values cross as UTF-16.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "SetTableFieldAsString")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTableFieldAsString(Int32 Handle, string Name, string Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "SetTableFieldAsInteger")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTableFieldAsInteger(Int32 Handle, string Name, Int32 Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "SetTableFieldAsBoolean")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTableFieldAsBoolean(Int32 Handle, string Name, bool Value);

        /// <summary>
        /// Private for the same reason as _GetTableFieldAsDate. SetTableFieldAsDate converts a
        /// DateTime with ToOADate before calling it.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "SetTableFieldAsDate")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool _SetTableFieldAsDate(int Handle, string Name, double Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "SetTableFieldAsFloat")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTableFieldAsFloat(Int32 Handle, string Name, double Value);

        /// <summary>
        /// As with GetTableFieldAsBytes, Buffer is caller-owned unmanaged memory with no length
        /// argument.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "SetTableFieldAsBytes")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SetTableFieldAsBytes(Int32 Handle, string Name, IntPtr Buffer);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldStrings")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTableFieldStrings(Int32 Handle, string Name, StringBuilder Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetTableFieldValues")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetTableFieldValues(Int32 Handle, string Name, StringBuilder Value);

        [DllImport(path, EntryPoint = "CreatePolaSys")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CreatePolaSys();

        [DllImport(path, EntryPoint = "FreePolaSys")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool FreePolaSys();

        [DllImport(path, EntryPoint = "GetKartaPracyParams")]
        public static extern Int32 GetKartaPracyParams(Int32 Par);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetCalendarForKartaPracy")]
        public static extern void GetCalendarForKartaPracy(string Name, Int32 Year, Int32 Month);

        /// <summary>
        /// P is a raw pointer to caller-owned memory that is passed with the year and month.
        /// SetKartaPracy takes such a pointer back.
        /// </summary>
        [DllImport(path, EntryPoint = "GetKartaPracy")]
        public static extern void GetKartaPracy(Int32 Year, Int32 Month, IntPtr P);

        [DllImport(path, EntryPoint = "SetKartaPracy")]
        public static extern void SetKartaPracy(IntPtr P);

        [DllImport(path, EntryPoint = "GetECP")]
        public static extern void GetECP(Int32 Day);

        [DllImport(path, EntryPoint = "AnalyzeECP")]
        public static extern void AnalyzeECP(Int32 Day);

        [DllImport(path, EntryPoint = "GetKPDay")]
        public static extern Int32 GetKPDay(Int32 Mode, Int32 Day, Int32 What);

        [DllImport(path, EntryPoint = "SetKPDay")]
        public static extern void SetKPDay(Int32 Mode, Int32 Day, Int32 What, Int32 Value);

        [DllImport(path, EntryPoint = "LiczNadgodziny")]
        public static extern void LiczNadgodziny();

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetZatrIndParams")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetZatrIndParams(string Nazwa);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetGodzUrlPozostalo")]
        public static extern Int32 GetGodzUrlPozostalo(Int32 Rodzaj, Int32 Year, Int32 Month, Int32 Day, StringBuilder Godz8Days);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "DostepnaData")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DostepnaData(string Nazwa, DateTime Data);

        //***************** Funkcje API *****************

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetBinConnectionString")]
        public static extern void GetBinConnectionString(StringBuilder Value);

        /// <summary>
        /// These connection-string and date-format getters return void, so their only output is
        /// what lands in the caller-sized StringBuilder.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetDaneXConnectionString")]
        public static extern void GetDaneXConnectionString(StringBuilder Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetSQLDateFormat")]
        public static extern void GetSQLDateFormat(StringBuilder Value);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetUserIniString")]
        public static extern void GetUserIniString(string Section, string Ident, string DefaultValue, StringBuilder Value);

        /// <summary>
        /// GetUserIniInt and GetUserIniBool return the value itself and take a DefaultValue of the
        /// same type.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetUserIniInt")]
        public static extern Int32 GetUserIniInt(string Section, string Ident, Int32 DefaultValue);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetUserIniBool")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetUserIniBool(string Section, string Ident, bool DefaultValue);

        /// <summary>
        /// Takes and returns the raw OLE Automation double without converting it, unlike the
        /// table-field date wrapper. DateTime.FromOADate turns it into a date.
        /// </summary>
        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "GetUserIniDate")]
        public static extern double GetUserIniDate(string Section, string Ident, double DefaultValue);

        [DllImport(path, EntryPoint = "CheckServer")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CheckServer();

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "CreateJob")]
        public static extern int CreateJob(Int32 Ide, string Params);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "CreatePrintJob")]
        public static extern int CreatePrintJob(Int32 Doc, string Rml, string TN1, string TN2, string TN3, string TN4, Int32 Id1, Int32 Id2, Int32 Id3, Int32 Id4, string Params);

        /// <summary>
        /// TimeOut is 5000 when the caller omits it.
        /// </summary>
        [DllImport(path, EntryPoint = "WaitForJob")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool WaitForJob(Int32 Handle, Int32 TimeOut = 5000);

        [DllImport(path, CharSet = CharSet.Unicode, EntryPoint = "SavePrintJobToFile")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool SavePrintJobToFile(Int32 Handle, string FileName);

        [DllImport(path, EntryPoint = "ReleaseJob")]
        public static extern bool ReleaseJob(Int32 Handle);


        /// <summary>
        /// Converts the library's OLE Automation double. The whole part counts days from 30
        /// December 1899 and the fraction is the time of day. So 0 gives 1899-12-30, the value
        /// R2PAPICommon.GetMaxR2DateValue returns, and 1.5 gives noon the next day. FromOADate
        /// throws ArgumentException for values outside its range.
        /// </summary>
        public static DateTime GetTableFieldAsDate(Int32 Handle, string Name)
        {
            return DateTime.FromOADate(_GetTableFieldAsDate(Handle, Name));
        }

        /// <summary>
        /// Inverse of GetTableFieldAsDate: noon on 31 December 1899 is sent as 1.5.
        /// DateTime.MinValue is sent as 0, which reads back as 1899-12-30. ToOADate throws
        /// OverflowException for most other dates before year 100.
        /// </summary>
        public static bool SetTableFieldAsDate(int Handle, string Name, DateTime Value)
        {
            return _SetTableFieldAsDate(Handle, Name, Value.ToOADate());
        }
    }
}
