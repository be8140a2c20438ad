/*
 * Static lookup tables and helpers that map HR components, grouped HR elements, event and absence
 * definitions, dictionary definitions and work-time day patterns to integer ids. HRComponents is
 * the master table. Each grouped-element property turns a list of component names into
 * HRComponents keys through BuildElementKadrowyZgrupowany. ElementyZgrupowane gathers those groups
 * once, and the three name-based group queries search it. Event and absence lookups search their
 * tables by the Id column rather than by key. All state is public static and filled by field
 * initializers that run in text order, so tables read by later initializers must stay declared
 * above them.
 */
using Contract;
using mxKD;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ePracownik_out.R2Platnik
{
    /// <summary>
    /// Every member is static and the class holds no instance state, so callers use it only through
    /// the type name.
    /// </summary>
    public class R2HRComponentsHelper
    {
        /// <summary>
        /// Maps a component id to (display name, code, element type, parameter type, flag).
        /// BuildElementKadrowyZgrupowany looks entries up by display name and takes the first
        /// match, so display names must stay unique. Codes are not unique: "X_I" appears on both
        /// 16119 and 90049. Attribute rows such as "ulica" (8300) are shared by every group that
        /// lists that name. The flag is false only for 90049. Rows typed as dictionary parameters
        /// carry the names that GetDictionaryDefinition switches on.
        /// </summary>
        public static Dictionary<int, (string, string, MxKdTypElementu, MxKdTypParametruElementu, bool)> HRComponents = new Dictionary<int, (string, string, MxKdTypElementu, MxKdTypParametruElementu, bool)>()
        {
            //Grupa: Adres zameldowania
            { 8309, ("Adres zameldowania", "", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 8328, ("Adres zamieszkania", "", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 8495, ("Adres do korespondencji", "", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 8300, ("ulica", "_Ulica", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8301, ("nr domu", "_Nr_domu", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8302, ("nr lokalu", "_Nr_lokalu", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8304, ("kod pocztowy", "_Kod_pocztowy", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8305, ("poczta", "_Poczta", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8303, ("miejscowość", "_Miejscowosc", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8306, ("gmina", "_Gmina", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8332, ("powiat", "_Powiat", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8307, ("województwo", "_Wojewodztwo", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuSlownik, true) },
            { 8308, ("kraj", "_Kraj", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuSlownik, true) },
            { 90001, ("Adres PIT", "", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90002, ("e-mail", "_E_mail", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 14512, ("telefon komórkowy", "_Telkom", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8324, ("telefon prywatny", "_Telefon", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 90028, ("telefon służbowy", "Tel_sluzb_1", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 14513, ("e-mail pracownika", "Email_sluzb", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8313, ("imię", "Imie", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8314, ("drugie imię", "Drugie_imie", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8315, ("nazwisko", "Nazwisko", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8317, ("nazwisko rodowe", "Nazwisko_rodowe", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8331, ("płeć", "Plec", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuSlownik, true) },
            { 16119, ("id pracownika", "X_I", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 8323, ("NIP", "nip", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8322, ("PESEL", "PESEL", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 14514, ("numer ewidencyjny pracownika", "Identyfikator", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 13933, ("numer karty RCP", "NrKartyRCP", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8337, ("urząd skarbowy", "X_IUrzadSkarbowy", MxKdTypElementu.MxKdElementKadrowy, MxKdTypParametruElementu.MxKdParametrElementuSlownik, true) },
            { 90003, ("Konto bankowe", "Konto_bankowe", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 8335, ("nazwa banku", "Bank_", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8336, ("numer konta", "Nr_rachunku_", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 90004, ("Urodzony", "Urodzony", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 8318, ("data urodzenia", "Data_urodzenia", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuData, true) },
            { 90029, ("miejsce urodzenia", "Miejsce_urodzenia", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8320, ("imię ojca", "Imie_ojca", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8321, ("imię matki", "Imie_matki", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 8333, ("nazwisko panieńskie matki", "Nazwisko_rodowe_matki", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 90006, ("Bilans - Urlop wypoczynkowy", "Bilans_Urlop_wypoczynkowy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90007, ("Bilans - Urlop wypoczynkowy na żądanie", "Bilans_Urlop_wypoczynkowy_na_zadanie", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90008, ("Bilans - Ekwiwalent za urlop wypoczynkowy", "Bilans_Ekwiwalent__za_urlop_wypoczynkowy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90009, ("Bilans - Urlop okolicznościowy", "Bilans_Urlop_okolicznosciowy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90010, ("Bilans - Urlop opieka nad dzieckiem", "Bilans_Urlop_opieka_nad_dzieckiem", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90011, ("Bilans - Urlop szkoleniowy", "Bilans_Urlop_szkoleniowy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90012, ("Bilans - Urlop dodatkowy", "Bilans_Urlop_dodatkowy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90013, ("Bilans - Ekwiwalent za urlop dodatkowy", "Bilans_Ekwiwalent_za_urlop_dodatkowy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90014, ("Bilans - Urlop rehabilitacyjny", "Bilans_urlop_rehabilitacyjny", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90015, ("Bilans - Urlop firmowy", "Bilans_urlop_firmowy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90016, ("Bilans - Nieobecność płatna", "Bilans_nieobecnosc_platna", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90017, ("Bilans - Nieobecność płatna (uw)", "Bilans_nieobecnosc_platna_uw", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90018, ("Bilans - Nieobecność płatna (ekw)", "Bilans_nieobecnosc_platna_ekw", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90019, ("Bilans - Nieobecność płatna (siła wyższa)", "Bilans_nieobecnosc_platna_sila_wyzsza", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90065, ("Bilans - Urlop bezpłatny", "Bilans_urlop_bezplatny", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90066, ("Bilans - Urlop wychowawczy", "Bilans_urlop_wychowawczy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90067, ("Bilans - Nieobecność usprawiedliwiona", "Bilans_nieobecnosc_usprawiedliwiona", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90068, ("Bilans - Nieobecność nieusprawiedliwiona", "Bilans_nieobecnosc_nieusprawiedliwiona", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90069, ("Bilans - Urlop opiekuńczy", "Bilans_urlop_opiekunczy", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90070, ("Bilans - Służba wojskowa", "Bilans_sluzba_wojskowa", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90020, ("wymiar godziny", "Wymiar_godziny", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90021, ("wymiar dni", "Wymiar_dni", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90022, ("zaległy godziny", "zalegly_godziny", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90023, ("zaległy dni", "zalegly_dni", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90024, ("wykorzystano godziny", "wykorzystano_godziny", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90025, ("wykorzystano dni", "wykorzystano dni", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90026, ("pozostało godziny", "pozostalo_godziny", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90027, ("pozostało dni", "pozostalo_dni", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90005, ("Umowa o pracę", "Umowa_o_prace", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90049, ("id umowy", "X_I", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, false) },
            { 8490, ("wymiar czasu pracy", "Wymiar", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 13465, ("kwota wynagrodzenia zasadniczego", "X_?Wyliczony", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 8397, ("stanowisko", "Stanowisko", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuSlownik, true) },
            { 8469, ("data zawarcia umowy", "Od", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuData, true) },
            { 14809, ("nr umowy", "Numer", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 90030, ("Umowa zlecenia", "Umowa_zlecenia", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90031, ("Umowa o dzieło", "Umowa_dzielo", MxKdTypElementu.MxKdElementKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) },
            { 90034, ("data zawarcia umowy cywilnoprawnej", "Data_zawarcia_umowy", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuData, true) },
            { 90032, ("treść", "Tresc", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuNapis, true) },
            { 90033, ("kwota", "Kwota", MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany, MxKdTypParametruElementu.MxKdParametrElementuPusty, true) }
        };
        public static int SkladnikIdIncrementation = 100000; // id składnika w Płatniku = id typu zdarzenia
        public static int PolesysIdIncrementation = 150000; // id składnika w Polesys = id typu zdarzenia w HR
        public static int NieobecnosciIncrementation = 100000; // id nieobecności w Płatniku
        /// <summary>
        /// Maps an event definition key to (name, shortcut, Id), where Id is the value
        /// GetEventDefinitionId matches. Ids run 0 to 13. Each hourly ("godzinowy") row repeats the
        /// Id of its day-based row, for example UW and UWG both 0, so Ids 0, 2, 3, 4, 7, 9, 11, 12
        /// and 13 each appear twice. The keys do not overlap those of HRComponents or
        /// HRAbsenceDefinitions.
        /// </summary>
        public static Dictionary<int, (string ComponentName, string ComponentShortcut, int Id)> HREventDefinitions = new Dictionary<int, (string, string, int)>()
        {
            { 90035, ("Urlop wypoczynkowy", "UW", 0) },
            { 90036, ("Urlop wypoczynkowy na żądanie", "UŻ", 5) },
            { 90037, ("Ekwiwalent za urlop wypoczynkowy", "EKUW", 6) },
            { 90038, ("Urlop okolicznościowy", "UO", 1) },
            { 90039, ("Urlop opieka nad dzieckiem", "UOD", 2) },
            { 90040, ("Urlop szkoleniowy", "US", 7) },
            { 90041, ("Urlop dodatkowy", "UD", 3) },
            { 90042, ("Ekwiwalent za urlop dodatkowy", "EKUD", 8) },
            { 90043, ("Urlop rehabilitacyjny", "UR", 10) },
            { 90044, ("Urlop firmowy", "UF", 13) },
            { 90045, ("Nieobecność płatna", "NP", 4) },
            { 90046, ("Nieobecność płatna (uw)", "NPUW", 9) },
            { 90047, ("Nieobecność płatna (ekw)", "NPEK", 11) },
            { 90048, ("Nieobecność płatna (siła wyższa)", "NPSW", 12) },
            { 90050, ("Urlop wypoczynkowy godzinowy", "UWG", 0) },
            { 90051, ("Urlop opieka nad dzieckiem godzinowy", "UODG", 2) },
            { 90052, ("Urlop szkoleniowy godzinowy", "USG", 7) },
            { 90053, ("Urlop dodatkowy godzinowy", "UDG", 3) },
            { 90054, ("Urlop firmowy godzinowy", "UFG", 13) },
            { 90055, ("Nieobecność płatna godzinowy", "NPG", 4) },
            { 90056, ("Nieobecność płatna (uw) godzinowy", "NPUWG", 9) },
            { 90057, ("Nieobecność płatna (ekw) godzinowy", "NPEKG", 11) },
            { 90058, ("Nieobecność płatna (siła wyższa) godzinowy", "NPSWG", 12) }
        };
        /// <summary>
        /// Each Id is NieobecnosciIncrementation plus a small index, giving 100000 to 100005. This
        /// only works because that field's initializer sits earlier in the class: static
        /// initializers run in text order, so moving it below this table would leave it at 0 here
        /// and the Ids would be 0 to 5.
        /// </summary>
        public static Dictionary<int, (string ComponentName, string ComponentShortcut, int Id)> HRAbsenceDefinitions = new Dictionary<int, (string, string, int)>()
        {
            { 90059, ("Urlop bezpłatny", "NUB", (0 + NieobecnosciIncrementation)) },
            { 90060, ("Urlop wychowawczy", "NUW", (1 + NieobecnosciIncrementation)) },
            { 90061, ("Służba wojskowa", "NSW", (2 + NieobecnosciIncrementation)) },
            { 90062, ("Nieobecność usprawiedliwiona", "NNU", (3 + NieobecnosciIncrementation)) },
            { 90063, ("Nieobecność nieusprawiedliwiona", "NNN", (4 + NieobecnosciIncrementation)) },
            { 90064, ("Urlop opiekuńczy", "NUO", (5 + NieobecnosciIncrementation)) },
        };
        /// <summary>
        /// Holds (group name, component ids, kind, update allowed) for all 29 grouped elements,
        /// built once at type initialization. It can read the properties below safely because
        /// HRComponents is declared above it and is already filled. The list is a snapshot: each
        /// property getter builds a fresh tuple and list on every call, so changing a list returned
        /// by a property does not change this one.
        /// </summary>
        public static List<(string, List<int>, RodzajElementuZgrupowanego, bool)> ElementyZgrupowane = new List<(string, List<int>, RodzajElementuZgrupowanego, bool)>()
        {
            // Group names in this list are unique, so FirstOrDefault and Count in the queries
            // below find at most one entry per name, and the order only affects enumeration.
            AdresZameldowania,
            AdresZamieszkania,
            AdresDoKorespondencji,
            AdresPIT,
            KontoBankowe,
            Urodzony,
            UmowaOPrace,
            UmowaZlecenia,
            UmowaODzielo,
            BilansUrlopWypczynkowy,
            BilansUrlopWypoczynkowyNaZadanie,
            BilansEkwiwalentZaUrlopWypoczynkowy,
            BilansUrlopOkolicznosciowy,
            BilansUrlopOpiekaNadDzieckiem,
            BilansUrlopSzkoleniowy,
            BilansUrlopDodatkowy,
            BilansEkwiwalentZaUrlopDodatkowy,
            BilansUrlopRehabilitacyjny,
            BilansUrlopFirmowy,
            BilansNieobecnoscPlatna,
            BilansNieobecnoscPlatnaUw,
            BilansNieobecnoscPlatnaEkw,
            BilansNieobecnoscPlatnaSilaWyzsza,
            BilansUrlopBezplatny,
            BilansUrlopOpiekunczy,
            BilansUrlopWychowawczy,
            BilansSluzbaWojskowa,
            BilansNieobecnoscUsprawiedliwiona,
            BilansNieobecnoscNieusprawiedliwiona
        };
        #region Grupy kadrowe
        /// <summary>
        /// Resolves each name in elementy to the key of the first HRComponents entry with that
        /// display name, keeping the order of elementy. For example, KontoBankowe passes "nazwa
        /// banku" and "numer konta" and gets [8335, 8336]. FirstOrDefault on a name with no entry
        /// yields a default pair whose Key is 0, so an unknown element adds 0 instead of being
        /// skipped. The result tuple has the same shape as ElementyZgrupowane's items.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BuildElementKadrowyZgrupowany(string nazwa, RodzajElementuZgrupowanego rodzajElementuZgrupowanego, bool mozliwaAktualizacja, params string[] elementy)
        {
            var ids = new List<int>();
            // The condition tests the group name nazwa, not element, so it gives the same answer
            // on every pass. If nazwa has an entry, every element is resolved; if not, ids stays
            // empty. Every group defined below has its name in HRComponents.
            foreach (string element in elementy)
                if (HRComponents.Any(x => x.Value.Item1 == nazwa))
                    ids.Add(HRComponents.FirstOrDefault(x => x.Value.Item1 == element).Key);
            return (nazwa, ids, rodzajElementuZgrupowanego, mozliwaAktualizacja);
        }
        // Grupy kadrowe pracownika
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) AdresZameldowania => BuildElementKadrowyZgrupowany
            ("Adres zameldowania", RodzajElementuZgrupowanego.Adresy, true, "ulica", "nr domu", "nr lokalu", "kod pocztowy", "poczta", "miejscowość", "gmina", "powiat", "województwo", "kraj", "e-mail", "telefon prywatny", "telefon komórkowy");
        /// <summary>
        /// All four address groups list the same 13 names and resolve to the same ids in the same
        /// order: 8300, 8301, 8302, 8304, 8305, 8303, 8306, 8332, 8307, 8308, 90002, 8324, 14512.
        /// They differ only in name, share kind Adresy, and all allow updates.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) AdresZamieszkania => BuildElementKadrowyZgrupowany
            ("Adres zamieszkania", RodzajElementuZgrupowanego.Adresy, true, "ulica", "nr domu", "nr lokalu", "kod pocztowy", "poczta", "miejscowość", "gmina", "powiat", "województwo", "kraj", "e-mail", "telefon prywatny", "telefon komórkowy");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) AdresDoKorespondencji => BuildElementKadrowyZgrupowany
            ("Adres do korespondencji", RodzajElementuZgrupowanego.Adresy, true, "ulica", "nr domu", "nr lokalu", "kod pocztowy", "poczta", "miejscowość", "gmina", "powiat", "województwo", "kraj", "e-mail", "telefon prywatny", "telefon komórkowy");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) AdresPIT => BuildElementKadrowyZgrupowany
            ("Adres PIT", RodzajElementuZgrupowanego.Adresy, true, "ulica", "nr domu", "nr lokalu", "kod pocztowy", "poczta", "miejscowość", "gmina", "powiat", "województwo", "kraj", "e-mail", "telefon prywatny", "telefon komórkowy");
        /// <summary>
        /// Resolves to [8335, 8336], and updates are allowed.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) KontoBankowe => BuildElementKadrowyZgrupowany
            ("Konto bankowe", RodzajElementuZgrupowanego.KontoBankowe, true, "nazwa banku", "numer konta");
        /// <summary>
        /// Resolves to [8318, 90029, 8320, 8321, 8333], and updates are allowed.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) Urodzony => BuildElementKadrowyZgrupowany
            ("Urodzony", RodzajElementuZgrupowanego.Urodzony, true, "data urodzenia", "miejsce urodzenia", "imię ojca", "imię matki", "nazwisko panieńskie matki");
        /// <summary>
        /// Resolves to [90049, 8490, 13465, 8397, 8469, 14809]. With mozliwaAktualizacja false,
        /// CzyMozliwaAktualizacjaElementuZgrupowanego returns false for this group, whatever the
        /// flags of its components are.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) UmowaOPrace => BuildElementKadrowyZgrupowany
            ("Umowa o pracę", RodzajElementuZgrupowanego.UmowaOPrace, false, "id umowy", "wymiar czasu pracy", "kwota wynagrodzenia zasadniczego", "stanowisko", "data zawarcia umowy", "nr umowy");
        /// <summary>
        /// Civil contract groups use "data zawarcia umowy cywilnoprawnej" (90034) rather than "data
        /// zawarcia umowy" (8469). They reuse "id umowy" and "nr umowy" from the employment
        /// contract, resolving to [90049, 90032, 90033, 90034, 14809].
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) UmowaZlecenia => BuildElementKadrowyZgrupowany
            ("Umowa zlecenia", RodzajElementuZgrupowanego.UmowaZlecenia, false, "id umowy", "treść", "kwota", "data zawarcia umowy cywilnoprawnej", "nr umowy");
        /// <summary>
        /// Same element list and ids as UmowaZlecenia. Only the name and the kind differ.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) UmowaODzielo => BuildElementKadrowyZgrupowany
            ("Umowa o dzieło", RodzajElementuZgrupowanego.UmowaODzielo, false, "id umowy", "treść", "kwota", "data zawarcia umowy cywilnoprawnej", "nr umowy");
        // Grupy kadrowe pracownika - bilans urlopów
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopWypczynkowy => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop wypoczynkowy", RodzajElementuZgrupowanego.BilansUrlopWypczynkowy, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        /// <summary>
        /// Each full balance group lists the eight counter names and resolves to 90020 through
        /// 90027 in that order. None of the balance groups allows updates.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopWypoczynkowyNaZadanie => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop wypoczynkowy na żądanie", RodzajElementuZgrupowanego.BilansUrlopWypoczynkowyNaZadanie, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansEkwiwalentZaUrlopWypoczynkowy => BuildElementKadrowyZgrupowany
            ("Bilans - Ekwiwalent za urlop wypoczynkowy", RodzajElementuZgrupowanego.BilansEkwiwalentZaUrlopWypoczynkowy, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopOkolicznosciowy => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop okolicznościowy", RodzajElementuZgrupowanego.BilansUrlopOkolicznosciowy, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopOpiekaNadDzieckiem => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop opieka nad dzieckiem", RodzajElementuZgrupowanego.BilansUrlopOpiekaNadDzieckiem, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopSzkoleniowy => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop szkoleniowy", RodzajElementuZgrupowanego.BilansUrlopSzkoleniowy, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopDodatkowy => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop dodatkowy", RodzajElementuZgrupowanego.BilansUrlopDodatkowy, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansEkwiwalentZaUrlopDodatkowy => BuildElementKadrowyZgrupowany
            ("Bilans - Ekwiwalent za urlop dodatkowy", RodzajElementuZgrupowanego.BilansEkwiwalentZaUrlopDodatkowy, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopRehabilitacyjny => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop rehabilitacyjny", RodzajElementuZgrupowanego.BilansUrlopRehabilitacyjny, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopFirmowy => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop firmowy", RodzajElementuZgrupowanego.BilansUrlopFirmowy, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansNieobecnoscPlatna => BuildElementKadrowyZgrupowany
            ("Bilans - Nieobecność płatna", RodzajElementuZgrupowanego.BilansNieobecnoscPlatna, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansNieobecnoscPlatnaUw => BuildElementKadrowyZgrupowany
            ("Bilans - Nieobecność płatna (uw)", RodzajElementuZgrupowanego.BilansNieobecnoscPlatnaUw, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansNieobecnoscPlatnaEkw => BuildElementKadrowyZgrupowany
            ("Bilans - Nieobecność płatna (ekw)", RodzajElementuZgrupowanego.BilansNieobecnoscPlatnaEkw, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansNieobecnoscPlatnaSilaWyzsza => BuildElementKadrowyZgrupowany
            ("Bilans - Nieobecność płatna (siła wyższa)", RodzajElementuZgrupowanego.BilansNieobecnoscPlatnaSilaWyzsza, false, "wymiar godziny", "wymiar dni", "zaległy godziny", "zaległy dni", "wykorzystano godziny", "wykorzystano dni", "pozostało godziny", "pozostało dni");
        /// <summary>
        /// This group and the five after it list only the two "wykorzystano" counters, resolving to
        /// [90024, 90025]. They carry no limit, backlog or remaining values.
        /// </summary>
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopBezplatny => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop bezpłatny", RodzajElementuZgrupowanego.BilansUrlopBezplatny, false, "wykorzystano godziny", "wykorzystano dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopWychowawczy => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop wychowawczy", RodzajElementuZgrupowanego.BilansUrlopWychowawczy, false, "wykorzystano godziny", "wykorzystano dni");
         public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansUrlopOpiekunczy => BuildElementKadrowyZgrupowany
            ("Bilans - Urlop opiekuńczy", RodzajElementuZgrupowanego.BilansUrlopOpiekunczy, false, "wykorzystano godziny", "wykorzystano dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansSluzbaWojskowa => BuildElementKadrowyZgrupowany
            ("Bilans - Służba wojskowa", RodzajElementuZgrupowanego.BilansSluzbaWojskowa, false, "wykorzystano godziny", "wykorzystano dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansNieobecnoscUsprawiedliwiona => BuildElementKadrowyZgrupowany
            ("Bilans - Nieobecność usprawiedliwiona", RodzajElementuZgrupowanego.BilansNieobecnoscUsprawiedliwiona, false, "wykorzystano godziny", "wykorzystano dni");
        public static (string, List<int>, RodzajElementuZgrupowanego, bool) BilansNieobecnoscNieusprawiedliwiona => BuildElementKadrowyZgrupowany
            ("Bilans - Nieobecność nieusprawiedliwiona", RodzajElementuZgrupowanego.BilansNieobecnoscNieusprawiedliwiona, false, "wykorzystano godziny", "wykorzystano dni");
        /// <summary>
        /// Metoda zwraca definicję słownika dla przekazanego kodu (nazwy) parametru elementu kadrowego lub atrybutu elementu kadrowego.
        /// </summary>
        /// <param name="elementName">Nazwa elementu kadrowego</param>
        /// <returns>Definicja słowanika ze słownikiem lub odwołaniem do słownika</returns>
        public static HRElementDictionaryDefinition GetDictionaryDefinition(string elementName)
        {
            // Any name not handled by the switch, including "urząd skarbowy", which HRComponents
            // also types as a dictionary parameter, gets this freshly constructed instance with
            // none of the properties below set.
            var definition = new HRElementDictionaryDefinition();
            // Matching is exact and case-sensitive against HRComponents display names such as
            // "województwo", not against the capitalized Name values set in the cases.
            switch (elementName)
            {
                case "województwo":
                    // An inline dictionary: the 16 voivodeships are held in Elements under keys 0
                    // to 15 in alphabetical order, with Bin false and no query.
                    definition = new HRElementDictionaryDefinition
                    {
                        Id = 1,
                        Name = "Województwo",
                        Elements = new Dictionary<int, string>()
                        {
                            { 0, "dolnośląskie" },
                            { 1, "kujawsko-pomorskie" },
                            { 2, "lubelskie" },
                            { 3, "lubuskie" },
                            { 4, "łódzkie" },
                            { 5, "małopolskie" },
                            { 6, "mazowieckie" },
                            { 7, "opolskie" },
                            { 8, "podkarpackie" },
                            { 9, "podlaskie" },
                            { 10, "pomorskie" },
                            { 11, "śląskie" },
                            { 12, "świętokrzyskie" },
                            { 13, "warmińsko-mazurskie" },
                            { 14, "wielkopolskie" },
                            { 15, "zachodniopomorskie" }
                        },
                        Bin = false,
                        Query = ""
                    };
                    break;
                case "płeć":
                    // An inline two-entry dictionary: 0 is kobieta and 1 is mężczyzna.
                    definition = new HRElementDictionaryDefinition
                    {
                        Id = 2,
                        Name = "Płeć",
                        Elements = new Dictionary<int, string>()
                        {
                            { 0, "kobieta" },
                            { 1, "mężczyzna" }
                        },
                        Bin = false,
                        Query = ""
                    };
                    break;
                case "kraj":
                    // The only case with Bin true. Elements is left empty and the values are
                    // described by Query, whose columns are aliased to Id and Nazwa.
                    definition = new HRElementDictionaryDefinition
                    {
                        Id = 3,
                        Name = "Kraj",
                        Elements = new Dictionary<int, string>(),
                        Bin = true,
                        Query = "SELECT [X_I] As Id, [Nazwa] As Nazwa FROM [Kraje]"
                    };
                    break;
                // Zwyczajny słownik, nie bin. Czyli musi być załadowany, co oznacza dodatkowe w załadownianiu
                case "stanowisko":
                    // Uses the same Id/Nazwa column aliases as "kraj", but Bin is false, and
                    // Elements starts empty.
                    definition = new HRElementDictionaryDefinition
                    {
                        Id = 4,
                        Name = "Stanowisko",
                        Elements = new Dictionary<int, string>(),
                        Bin = false,
                        Query = "SELECT [X_I] As Id, [Nazwa] As Nazwa FROM [STANOW]"
                    };
                    break;
            }
            // Each call returns a new instance, so callers can modify it without affecting later
            // calls.
            return definition;
        }
        /// <summary>
        /// Kind of a grouped element. It has 26 members because the four address groups share
        /// Adresy. It is nested in the class, so outside code names it through
        /// R2HRComponentsHelper.
        /// </summary>
        public enum RodzajElementuZgrupowanego
        {
            /// <summary>
            /// As the first member, Adresy is the enum's default value (0).
            /// SprawdzRodzajElementuZgrupowanego also returns it for unknown names.
            /// </summary>
            Adresy,
            KontoBankowe,
            Urodzony,
            UmowaOPrace,
            UmowaZlecenia,
            UmowaODzielo,
            BilansUrlopWypczynkowy,
            BilansUrlopWypoczynkowyNaZadanie,
            BilansEkwiwalentZaUrlopWypoczynkowy,
            BilansUrlopOkolicznosciowy,
            BilansUrlopOpiekaNadDzieckiem,
            BilansUrlopSzkoleniowy,
            BilansUrlopDodatkowy,
            BilansEkwiwalentZaUrlopDodatkowy,
            BilansUrlopRehabilitacyjny,
            BilansUrlopFirmowy,
            BilansNieobecnoscPlatna,
            BilansNieobecnoscPlatnaUw,
            BilansNieobecnoscPlatnaEkw,
            BilansNieobecnoscPlatnaSilaWyzsza,
            BilansUrlopBezplatny,
            BilansUrlopWychowawczy,
            BilansUrlopOpiekunczy,
            BilansSluzbaWojskowa,
            BilansNieobecnoscUsprawiedliwiona,
            BilansNieobecnoscNieusprawiedliwiona
        }
        /// <summary>
        /// Returns the kind of the group with the given name. For a name with no entry,
        /// FirstOrDefault yields a default tuple whose Item3 is Adresy, so an unknown name cannot
        /// be told apart from an address group. Check CzyIstniejeDefinicjaElementuZgrupowanego
        /// first when that matters.
        /// </summary>
        public static RodzajElementuZgrupowanego SprawdzRodzajElementuZgrupowanego(string nazwaElementu)
        {
            return ElementyZgrupowane.FirstOrDefault(e => e.Item1 == nazwaElementu).Item3;
        }
        public static bool CzyIstniejeDefinicjaElementuZgrupowanego(string nazwaElementu)
        {
            // The count covers the whole list, and any count above zero gives the same result as
            // Any. Matching is exact and case-sensitive on the group name.
            return ElementyZgrupowane.Count(e => e.Item1 == nazwaElementu) > 0;
        }
        public static bool CzyMozliwaAktualizacjaElementuZgrupowanego(string nazwaElementu)
        {
            // True only when a group with that name exists and its fourth item is true. That holds
            // for the four address groups, Konto bankowe and Urodzony; every contract and balance
            // group returns false, as does an unknown name.
            return ElementyZgrupowane.Count(e => e.Item1 == nazwaElementu && e.Item4) > 0;
        }
        #endregion
        #region Work Time (opcja)
        /// <summary>
        /// Maps a day-pattern key to (name, flag, colour), with colours written as #rrggbb hex
        /// strings. The flag is true only for keys 3, 32 and 31. Entries with the same colour share
        /// it: 32 uses key 2's colour, 31 uses key 1's colour, and 13 and 23 use key 3's colour.
        /// </summary>
        public static Dictionary<int, (string, bool, string)> WorkTimeDayPatternsForNominalWorkTime = new Dictionary<int, (string, bool, string)>()
        {
            { 1, ("Święto", false, "#cd4121") },
            { 2, ("Dzień wolny", false, "#008200") },
            { 3, ("Dzień pracy", true, "#eaeaea") },
            { 32, ("Praca w dniu wolnym", true, "#008200") },
            { 31, ("Praca w święto", true, "#cd4121") },
            { 13, ("Święto w dniu pracy", false, "#eaeaea") },
            { 23, ("Wolne w dniu pracy", false, "#eaeaea") },
            { 0,  ("Nieokreślone", false, "#c4c2c5") }
        };
        /// <summary>
        /// A single work type keyed 1, stored as (name, number).
        /// </summary>
        public static Dictionary<int, (string, int)> WorkTimeTypes = new Dictionary<int, (string, int)>()
        {
            { 1, ("Domyślny rodzaj pracy", 2)}
        };
        #endregion
        /// <summary>
        /// Pobierz id definicji zdarzenia
        /// </summary>
        ///<param name="rDnia">Id rodzaju dnia</param>
        ///<returns>Id typu zdarzenia odpowiadające rodzajowi dnia</returns>
        public static int GetEventDefinitionId(int rDnia)
        {
            // Finds the event key whose Id equals rDnia. Hourly rows repeat day-based Ids, so for
            // example rDnia 4 matches both 90045 and 90055, and the result is whichever pair the
            // dictionary enumerates first. With no match, FirstOrDefault gives a default pair and
            // the method returns 0.
            return HREventDefinitions.Where(def => def.Value.Item3 == rDnia).FirstOrDefault().Key;
        }
        /// <summary>
        /// Pobierz id definicji nieobecności
        /// </summary>
        ///<param name="rDnia">Id rodzaju dnia (nieobecności)</param>
        ///<returns>Id typu nieobecności odpowiadające rodzajowi dnia (nieobecności)</returns>
        public static int GetAbsenceDefinitionId(int rDnia)
        {
            // rDnia must include the 100000 offset: 100002 returns 90061, while 2 matches nothing
            // and returns 0. Each absence Id occurs once, so at most one key can match.
            return HRAbsenceDefinitions.Where(def => def.Value.Item3 == rDnia).FirstOrDefault().Key;
        }
        /// <summary>
        /// Pobierz id pozostałych definicji zdarzeń
        /// </summary>
        public static List<int> GetHrEventDefinitionConflicts(int hrEventDefinitionId)
        {
            // Returns every event key except the one given. An id that is not in the table removes
            // nothing, so all 23 keys come back.
            return HREventDefinitions.Keys.Where(x => x != hrEventDefinitionId).ToList();
        }
        /// <summary>
        /// Pobierz id pozostałych definicji nieobecności
        /// </summary>
        public static List<int> GetHrAbsenceDefinitionConflicts(int hrAbsenceDefinitionId)
        {
            // Returns every absence key except the one given, or all six keys when the id is not
            // in the table.
            return HRAbsenceDefinitions.Keys.Where(x => x != hrAbsenceDefinitionId).ToList();
        }
        /// <summary>
        /// Konwertuj Integer na Guid
        /// </summary>
        public static Guid Int2Guid(int value)
        {
            // All 16 bytes start as zero, and only the first four are overwritten, so two
            // different ints always give two different Guids.
            byte[] bytes = new byte[16];
            // BitConverter writes the int in the machine's byte order. On a little-endian machine,
            // 5 becomes bytes 05 00 00 00.
            BitConverter.GetBytes(value).CopyTo(bytes, 0);
            // The Guid byte constructor reads its first four bytes as a little-endian int, so on a
            // little-endian machine 5 becomes 00000005-0000-0000-0000-000000000000 and -1 becomes
            // ffffffff-0000-0000-0000-000000000000.
            return new Guid(bytes);
        }
        /// <summary>
        /// Konwertuj Guid na natywny Integer
        /// </summary>
        public static int Guid2Int(Guid value)
        {
            // ToByteArray returns the bytes in the same layout the constructor in Int2Guid reads,
            // so the first four bytes are the ones Int2Guid wrote.
            byte[] b = value.ToByteArray();
            // Only the first four bytes are read and the other twelve are ignored.
            // Guid2Int(Int2Guid(n)) returns n for every int, but different Guids that share their
            // first four bytes map to the same int.
            return BitConverter.ToInt32(b, 0);
        }
    }
}
