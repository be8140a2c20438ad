/*
 * Declares managed views of COM interfaces and enums, matched to a COM server by GUID and dispatch
 * id, through which the rest of the program calls that server. IMxKdDaneKadrowe members take an
 * element as a VARIANT plus value numbers or dates, and hand back IMxKdWartoscKadrowa objects,
 * each with a validity range and a VARIANT value. The dictionary and grouped value interfaces
 * expose a dictionary, or a counted list of elements, in place of a plain value. The enums carry
 * the server's integer codes, so their numbers matter and their order and names do not:
 * MxKdTypParametruElementu lists 255 first, and MxKdGodziny puts 1 before 0.
 */
using System;
using System.Data.SqlTypes;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Forte.Kadry.KDFAppCOMServer;
using Symfonia.Common.Dictionaries;
using Symfonia.Common.StructTree;

namespace mxKD
{
	#region mxKD

	/// <summary>
	/// ComImport with this GUID makes a cast of a COM object to this interface run QueryInterface
	/// for that IID, and TypeIdentifier lets the CLR treat it as equivalent to any other type
	/// carrying the same GUID. Members named get_ stand for COM property getters that take
	/// parameters, which C# can't declare by name, so callers invoke them as methods. Their
	/// InternalCall flag leaves the body to the runtime, which forwards the call to the COM object.
	/// NumerDanej in get_LiczbaWartosci is marked Optional, so a C# caller may omit it and then
	/// passes 0.
	/// </summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("B10B65B2-88AF-43FF-953A-888D862FEF3C")]
	[System.Runtime.InteropServices.TypeIdentifierAttribute()]
	public interface IMxKdDaneKadrowe
	{        
		/// <summary>
		/// Both DateTime arguments cross as OLE Automation DATE values, which carry no time zone or
		/// DateTimeKind, so a UTC time and a local time with equal ticks reach the server as the
		/// same instant.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(3)]
		void DataObowiazywania([System.Runtime.InteropServices.InAttribute()]System.DateTime DataOd, [System.Runtime.InteropServices.InAttribute()]System.DateTime DataDo);
		 /// <param name="pVal">[In]</param>
		[System.Runtime.InteropServices.DispIdAttribute(9)]
		void DodajElement([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]object pVal);
		/// <summary>
		/// Dispatch ids such as 11 must equal the server's own numbers for late-bound IDispatch
		/// calls to reach the right member; they need not be contiguous.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(11)]
		void WyczyscKolekcje();
		/// <summary>
		/// Takes no arguments and returns nothing, so a failure reported by the server's HRESULT
		/// surfaces in the caller as an exception, not as a return value.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(12)]
		void ZapiszZmiany();
		/// <summary>
		/// The indexer is named LiczbaDanych for .NET metadata, while C# reads it as obj[element].
		/// The element crosses as a VARIANT: a boxed int becomes VT_I4, a string VT_BSTR, and null
		/// VT_EMPTY.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerNameAttribute("LiczbaDanych")]
		[System.Runtime.InteropServices.DispIdAttribute(13)]
		int this[[System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Element] { [System.Runtime.InteropServices.DispIdAttribute(13)] get; }
		/// <param name="Element">[In, MarshalAs(UnmanagedType.Struct)]object</param>
		/// <param name="NumerDanej">[In, Optional]int</param>
		[System.Runtime.InteropServices.DispIdAttribute(14)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		int get_LiczbaWartosci([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]object Element, [System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.OptionalAttribute]int NumerDanej);
		/// <param name="NumerDanej">[In]int</param>
		/// <param name="numerwartosci">[In]int</param>
		[System.Runtime.InteropServices.DispIdAttribute(15)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		IMxKdWartoscKadrowa get_WartoscKadrowa([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]object Element, [System.Runtime.InteropServices.InAttribute()]int NumerDanej, [System.Runtime.InteropServices.InAttribute()]int numerwartosci);
		/// <param name="DataOd">[In]DateTime</param>
		/// <param name="DataDo">[In]DateTime</param>
		[System.Runtime.InteropServices.DispIdAttribute(16)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		IMxKdWartoscKadrowa DodajDanaKadrowa([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]object Element, [System.Runtime.InteropServices.InAttribute()]System.DateTime DataOd, [System.Runtime.InteropServices.InAttribute()]System.DateTime DataDo);
		/// <param name="NumerDanej">[In]int</param>
		/// <param name="DataOd">[In]DateTime</param>
		/// <param name="DataDo">[In]DateTime</param>
		[System.Runtime.InteropServices.DispIdAttribute(17)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		IMxKdWartoscKadrowa DodajWartoscKadrowa([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]object Element, [System.Runtime.InteropServices.InAttribute()]int NumerDanej, [System.Runtime.InteropServices.InAttribute]System.DateTime DataOd, [System.Runtime.InteropServices.InAttribute]System.DateTime DataDo);
		/// <param name="NumerDanej">[In]int</param>
		/// <param name="numerwartosci">[In]int</param>
		[System.Runtime.InteropServices.DispIdAttribute(18)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void UsunWartoscKadrowa([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]object Element, [System.Runtime.InteropServices.InAttribute()]int NumerDanej, [System.Runtime.InteropServices.InAttribute()]int numerwartosci);
		/// <param name="numerwartosci">[In]int</param>
		[System.Runtime.InteropServices.DispIdAttribute(19)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		void UsunDanaKadrowa([System.Runtime.InteropServices.InAttribute, System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]object Element, [System.Runtime.InteropServices.InAttribute()]int numerwartosci);
		/// <summary>
		/// A bool on a COM interface marshals as VARIANT_BOOL by default, so the server sees -1 for
		/// true and 0 for false. The getter and the setter share dispatch id 22.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(22)]
		bool EdycjaDanychWZamknietymOkresie { [System.Runtime.InteropServices.DispIdAttribute(22)] get; [System.Runtime.InteropServices.DispIdAttribute(22)] [param: System.Runtime.InteropServices.InAttribute()] set; }
	}
	/// mxKD.MxKdTypElementu
	[System.Runtime.InteropServices.TypeIdentifierAttribute("f5f745a7-ca87-42c7-a7f8-ae1a97980a79", "mxKD.MxKdTypElementu")]
	public enum MxKdTypElementu
	{
        /// mxKD.MxKdTypElementu.MxKdElementZgrupowany
        MxKdElementZgrupowany = 0,
        /// mxKD.MxKdTypElementu.MxKdSkladni
        MxKdSkladni = 1,
        /// mxKD.MxKdTypElementu.MxKdParametr
        MxKdParametr = 2,
        /// mxKD.MxKdTypElementu.MxKdObciazenie
        MxKdObciazenie = 3,
        /// mxKD.MxKdTypElementu.MxKdNaliczenie
        MxKdNaliczenie = 4,
        /// mxKD.MxKdTypElementu.MxKdElementKadrowy
        MxKdElementKadrowy = 5,
        /// mxKD.MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany
        MxKdAtrybutKadrowyZgrupowany = 6,
        /// mxKD.MxKdTypElementu.MxKdElementKadrowyZgrupowany
        MxKdElementKadrowyZgrupowany = 7,
        /// mxKD.MxKdTypElementu.MxKdElementKadrowyWidok
        MxKdElementKadrowyWidok = 8,
	}
	/// mxKD.MxKdTypParametruElementu
	[System.Runtime.InteropServices.TypeIdentifierAttribute("f5f745a7-ca87-42c7-a7f8-ae1a97980a79", "mxKD.MxKdTypParametruElementu")]
	public enum MxKdTypParametruElementu
	{
        /// mxKD.MxKdTypParametruElementu.MxKdParametrElementuPusty
        MxKdParametrElementuPusty = 255,
        /// mxKD.MxKdTypParametruElementu.MxKdParametrElementuNapis
        MxKdParametrElementuNapis = 0,
        /// mxKD.MxKdTypParametruElementu.MxKdParametrElementuData
        MxKdParametrElementuData = 1,
        /// mxKD.MxKdTypParametruElementu.MxKdParametrElementuSlownik
        MxKdParametrElementuSlownik = 2,
        /// mxKD.MxKdTypParametruElementu.MxKdParametrElementuUlamek
        MxKdParametrElementuUlamek = 3,
        /// mxKD.MxKdTypParametruElementu.MxKdParametrElementuProgi
        MxKdParametrElementuProgi = 4,
        /// mxKD.MxKdTypParametruElementu.MxKdParametrElementuLMD
        MxKdParametrElementuLMD = 5,
	}
	/// mxKD.MxKdTypWartosciKadrowej
	[System.Runtime.InteropServices.TypeIdentifierAttribute("f5f745a7-ca87-42c7-a7f8-ae1a97980a79", "mxKD.MxKdTypWartosciKadrowej")]
	public enum MxKdTypWartosciKadrowej
	{
        /// mxKD.MxKdTypWartosciKadrowej.MxKdWartoscKadrowa
        MxKdWartoscKadrowa = 0,
        /// mxKD.MxKdTypWartosciKadrowej.MxKdWartoscSlownikowa
        MxKdWartoscSlownikowa = 1,
        /// mxKD.MxKdTypWartosciKadrowej.MxKdWartoscZgrupowana
        MxKdWartoscZgrupowana = 2,
        /// mxKD.MxKdTypWartosciKadrowej.MxKdWartoscLMD
        MxKdWartoscLMD = 4,
	}
	/// mxKD.MxKdDzienTygodnia
	[System.Runtime.InteropServices.TypeIdentifierAttribute("f5f745a7-ca87-42c7-a7f8-ae1a97980a79", "mxKD.MxKdDzienTygodnia")]
	public enum MxKdDzienTygodnia
	{
        /// mxKD.MxKdDzienTygodnia.MxKdPierwszyDzienOkresu
        MxKdPierwszyDzienOkresu = 0,
        /// mxKD.MxKdDzienTygodnia.MxKdPoniedzialek
        MxKdPoniedzialek = 1,
        /// mxKD.MxKdDzienTygodnia.MxKdWtorek
        MxKdWtorek = 2,
        /// mxKD.MxKdDzienTygodnia.MxKdSroda
        MxKdSroda = 3,
        /// mxKD.MxKdDzienTygodnia.MxKdCzwartek
        MxKdCzwartek = 4,
        /// mxKD.MxKdDzienTygodnia.MxKdPiatek
        MxKdPiatek = 5,
        /// mxKD.MxKdDzienTygodnia.MxKdSobota
        MxKdSobota = 6,
        /// mxKD.MxKdDzienTygodnia.MxKdNiedziela
        MxKdNiedziela = 7,
	}
	/// mxKD.MxKdGodziny
	[System.Runtime.InteropServices.TypeIdentifierAttribute("f5f745a7-ca87-42c7-a7f8-ae1a97980a79", "mxKD.MxKdGodziny")]
	public enum MxKdGodziny
	{
        /// mxKD.MxKdGodziny.MxKdZPoprzedniegoDnia
        MxKdZPoprzedniegoDnia = 1,
        /// mxKD.MxKdGodziny.MxKdZAktualnegoDnia
        MxKdZAktualnegoDnia = 0,
        /// mxKD.MxKdGodziny.MxKdZNastepnegoDnia
        MxKdZNastepnegoDnia = 2,
        /// mxKD.MxKdGodziny.MxKdZNastepnegoDniaAll
        MxKdZNastepnegoDniaAll = 3,
	}
	/// <summary>
	/// Describes an element through getters only, so nothing on this interface changes the server's
	/// element. LiczbaElementowPowiazanych gives the count to loop over the ElementPowiazany
	/// indexer, and the interface does not fix whether Index starts at 0 or at 1.
	/// </summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("79733F71-AED6-46CE-B40B-4136CCA2137D")]
	[System.Runtime.InteropServices.TypeIdentifierAttribute()]
	public interface IMxKdElement
	{        
		/// <summary>
		/// Each property read is a separate call into the COM object, so a value needed inside a
		/// loop is cheaper to read once and keep.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(1)]
		int IdElementu { [System.Runtime.InteropServices.DispIdAttribute(1)] get; }
		/// <summary>
		/// The name comes back as a BSTR; a null BSTR from the server arrives as a null string, not
		/// an empty one.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(2)]
		string Nazwa { [System.Runtime.InteropServices.DispIdAttribute(2)] [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] get; }
		[System.Runtime.InteropServices.DispIdAttribute(3)]
		string Opis { [System.Runtime.InteropServices.DispIdAttribute(3)] [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.BStr)] get; }
		/// <summary>
		/// The server's integer is cast to MxKdTypElementu without any check, so a code the enum
		/// doesn't list still arrives as an unnamed value, and a switch on it needs a default
		/// branch.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(4)]
		MxKdTypElementu Typ { [System.Runtime.InteropServices.DispIdAttribute(4)] get; }
		/// <summary>
		/// A range test such as value &lt;= 5 misses MxKdParametrElementuPusty, which is 255, so
		/// that case must be tested explicitly. This property has dispatch id 8 although it is
		/// declared before id 5; for IDispatch calls, the ids identify members and the declaration
		/// order does not.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(8)]
		MxKdTypParametruElementu TypParametru { [System.Runtime.InteropServices.DispIdAttribute(8)] get; }
		[System.Runtime.InteropServices.DispIdAttribute(5)]
		int LiczbaElementowPowiazanych { [System.Runtime.InteropServices.DispIdAttribute(5)] get; }
		/// <param name="Index">[In]int</param>
		[System.Runtime.CompilerServices.IndexerNameAttribute("ElementPowiazany")]
		[System.Runtime.InteropServices.DispIdAttribute(6)]
		MxKdElement this[[System.Runtime.InteropServices.InAttribute()]int Index] { [System.Runtime.InteropServices.DispIdAttribute(6)] [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] get; }
		/// <summary>
		/// Returned as a plain int with no link to a dictionary object; any meaning of 0 or of
		/// negative ids rests with the server.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(9)]
		int IdSlownika { [System.Runtime.InteropServices.DispIdAttribute(9)] get; }
	}
	/// <summary>
	/// Each getter returns a COM interface pointer wrapped in a runtime callable wrapper. The
	/// underlying COM object stays referenced until that wrapper is collected or released with
	/// Marshal.ReleaseComObject.
	/// </summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("F85D171E-098B-448E-A68A-AE25C5A8F4F2")]
	[System.Runtime.InteropServices.TypeIdentifierAttribute()]
	public interface IMxKdPracownik
	{        
		[System.Runtime.InteropServices.DispIdAttribute(1)]
		int IdPracownika { [System.Runtime.InteropServices.DispIdAttribute(1)] get; }
		/// <summary>
		/// MarshalAs Interface on the getter return hands back the server's interface pointer; a
		/// null pointer arrives as null, so callers should check before use.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(13)]
		MxKdDaneKadrowe DaneKadrowe { [System.Runtime.InteropServices.DispIdAttribute(13)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
		[System.Runtime.InteropServices.DispIdAttribute(14)]
		MxKdKalendarz Kalendarz { [System.Runtime.InteropServices.DispIdAttribute(14)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
		[System.Runtime.InteropServices.DispIdAttribute(15)]
		MxKdZdarzenia Zdarzenia { [System.Runtime.InteropServices.DispIdAttribute(15)] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
	}
	/// <summary>
	/// One dated value: its validity range can be read and written, its kind can only be read, and
	/// its VARIANT value can be both read and replaced.
	/// </summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("A54C177B-E109-4E6B-A464-DE715F3A2099")]
	[System.Runtime.InteropServices.TypeIdentifierAttribute()]
	public interface IMxKdWartoscKadrowa
	{
		/// <summary>
		/// Both validity dates can be written; nothing makes the start date come
		/// before the end date.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(1)]
		System.DateTime DataObowiazywaniaOd { [System.Runtime.InteropServices.DispIdAttribute(1)] get; [System.Runtime.InteropServices.DispIdAttribute(1)] [param: System.Runtime.InteropServices.InAttribute()] set; }
		[System.Runtime.InteropServices.DispIdAttribute(2)]
		System.DateTime DataObowiazywaniaDo { [System.Runtime.InteropServices.DispIdAttribute(2)] get; [System.Runtime.InteropServices.DispIdAttribute(2)] [param: System.Runtime.InteropServices.InAttribute()] set; }
		/// <summary>
		/// The codes run 0, 1, 2 and 4, with no 3, so they can't index a four-element array
		/// directly by value.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(4)]
		MxKdTypWartosciKadrowej TypWartosci { [System.Runtime.InteropServices.DispIdAttribute(4)] get; }
		/// <summary>
		/// Read as a VARIANT and returned as dynamic, so member access on it binds at run time:
		/// VT_I4 arrives as a boxed int, VT_BSTR as a string, VT_DATE as a DateTime, and VT_EMPTY
		/// as null. Assigning converts the .NET value back to a VARIANT in the same way.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(7)]
		dynamic Wartosc { [System.Runtime.InteropServices.DispIdAttribute(7)] [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] get; [System.Runtime.InteropServices.DispIdAttribute(7)] [param: System.Runtime.InteropServices.InAttribute(), System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] set; }
	}
	/// <summary>
	/// A value tied to a dictionary: its start date and NumerWartosc can be written, while Slownik
	/// and Wartosc can only be read. It declares no end date, unlike IMxKdWartoscKadrowa.
	/// </summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("0FA49BBF-3E00-49D9-B0BD-49190B4FB83B")]
	[System.Runtime.InteropServices.TypeIdentifierAttribute()]
	public interface IMxKdWartoscKadrowaSlownik
	{        
		[System.Runtime.InteropServices.DispIdAttribute(1)]
		System.DateTime DataObowiazywaniaOd { [System.Runtime.InteropServices.DispIdAttribute(1)] get; [System.Runtime.InteropServices.DispIdAttribute(1)] [param: System.Runtime.InteropServices.InAttribute()] set; }
		/// <summary>
		/// Dispatch ids belong to each interface separately, so 7 means Slownik here, while it
		/// means Wartosc on IMxKdWartoscKadrowa.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(7)]
		MxKdSlownik Slownik { [System.Runtime.InteropServices.DispIdAttribute(7)] [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] get; }
		/// <summary>
		/// Only a getter is declared, so assigning to Wartosc through this interface does not
		/// compile.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(8)]
		dynamic Wartosc { [System.Runtime.InteropServices.DispIdAttribute(8)] [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Struct)] get; }
		/// <summary>
		/// A plain int passed in and out; nothing on this interface bounds it or checks it against
		/// the values of Slownik.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(9)]
		int NumerWartosc { [System.Runtime.InteropServices.DispIdAttribute(9)] get; [System.Runtime.InteropServices.DispIdAttribute(9)] [param: System.Runtime.InteropServices.InAttribute()] set; }
	}
	/// <summary>
	/// A value made of a validity range and a counted list of elements. The Element indexer returns
	/// each element, and get_Wartosc returns an IMxKdWartoscKadrowa for the element number NrElem.
	/// </summary>
	[System.Runtime.InteropServices.ComImportAttribute()]
	[System.Runtime.InteropServices.GuidAttribute("0AEA2BE3-CB14-482F-B3AE-714236C61F74")]
	[System.Runtime.InteropServices.TypeIdentifierAttribute()]
	public interface IMxKdWartoscKadrowaZgrupowana
	{        
		[System.Runtime.InteropServices.DispIdAttribute(1)]
		System.DateTime DataObowiazywaniaOd { [System.Runtime.InteropServices.DispIdAttribute(1)] get; [System.Runtime.InteropServices.DispIdAttribute(1)] [param: System.Runtime.InteropServices.InAttribute()] set; }
		[System.Runtime.InteropServices.DispIdAttribute(2)]
		System.DateTime DataObowiazywaniaDo { [System.Runtime.InteropServices.DispIdAttribute(2)] get; [System.Runtime.InteropServices.DispIdAttribute(2)] [param: System.Runtime.InteropServices.InAttribute()] set; }
		/// <summary>
		/// This count bounds both the Element indexer and get_Wartosc. Each read is a separate call
		/// into the COM server, so it is best read once before looping.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(7)]
		int LiczbaElementow { [System.Runtime.InteropServices.DispIdAttribute(7)] get; }
		/// <param name="Index">[In]int</param>
		[System.Runtime.CompilerServices.IndexerNameAttribute("Element")]
		[System.Runtime.InteropServices.DispIdAttribute(8)]
		MxKdElement this[[System.Runtime.InteropServices.InAttribute()]int Index] { [System.Runtime.InteropServices.DispIdAttribute(8)] [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)] get; }
		/// <param name="NrElem">[In]int</param>
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
		[System.Runtime.InteropServices.DispIdAttribute(9)]
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		IMxKdWartoscKadrowa get_Wartosc([System.Runtime.InteropServices.InAttribute()]int NrElem);
	}

	#endregion
}
