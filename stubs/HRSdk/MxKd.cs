// Stand-in for the HR system's SDK: the mxKD object model, read and written through SqlClient on the
// firm database that OpenFirm opened (KD.SKLADNIKI, KD.HRV_ROWS/HRV_ITEMS, KD.INST_ZDARZEN, KD.INST_SCH_CZAS, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Forte.Kadry.KDFAppServices;
using Symfonia.Common.Dictionaries;

namespace mxKD
{
    /// <summary>Filtrowana lista z bazy firmy; warunki SDK ("Pole=1", "Pole = 'x'", "Pole in (1,2)" łączone AND) stają się parametrami SQL.</summary>
    internal class Zapytanie<T>
    {
        static readonly Regex Wzor = new Regex(@"\G\s*(?:AND\s+)?(\w+)\s*(?:=\s*(?:'((?:[^']|'')*)'|(-?\d+))|IN\s*\(([-\d,\s]*)\))\s*", RegexOptions.IgnoreCase);
        readonly string sql;
        readonly Dictionary<string, string> pola;
        readonly Func<object[], T> nowy;
        internal readonly object[] Stale;
        string warunki = "";
        List<T> lista;

        /// <param name="sql">Zapytanie z {0} w miejscu warunków; stałe parametry to @p0..</param>
        /// <param name="pola">Pola warunków i ich kolumny: "Pole=kolumna,..."</param>
        internal Zapytanie(string sql, string pola, Func<object[], T> nowy, params object[] stale)
        {
            this.sql = sql;
            this.pola = pola.Split(',').Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1], StringComparer.OrdinalIgnoreCase);
            this.nowy = nowy;
            Stale = stale;
        }

        internal void Ustaw(string w)
        {
            Where(w, new List<object>());
            warunki = w ?? "";
            lista = null;
        }

        internal void Odswiez() => lista = null;

        string Where(string w, List<object> p)
        {
            w = w ?? "";
            var czesci = new List<string>();
            int koniec = 0;
            for (var m = Wzor.Match(w); m.Success && m.Length > 0; m = m.NextMatch())
            {
                koniec = m.Index + m.Length;
                if (!pola.TryGetValue(m.Groups[1].Value, out var kol)) throw new ArgumentException($"Nieznane pole '{m.Groups[1].Value}' w warunku: {w}");
                bool wiele = m.Groups[4].Success;
                var wart = wiele ? m.Groups[4].Value.Split(',').Select(x => (object)int.Parse(x)).ToList()
                    : new List<object> { m.Groups[2].Success ? (object)m.Groups[2].Value.Replace("''", "'") : int.Parse(m.Groups[3].Value) };
                var nazwy = wart.Select(v => { p.Add(v); return "@p" + (p.Count - 1); }).ToList();
                czesci.Add(wiele ? $"{kol} IN ({string.Join(", ", nazwy)})" : $"{kol} = {nazwy.Single()}");
            }
            if (koniec < w.Length) throw new ArgumentException("Nieprawidłowy warunek: " + w);
            return czesci.Count == 0 ? "1 = 1" : string.Join(" AND ", czesci);
        }

        internal List<T> Lista
        {
            get
            {
                if (lista == null)
                {
                    var p = new List<object>(Stale);
                    string where = Where(warunki, p);
                    lista = Baza.Czytaj(string.Format(sql, where), p.ToArray()).Select(nowy).ToList();
                }
                return lista;
            }
        }

        internal T this[int i] => i >= 0 && i < Lista.Count ? Lista[i]
            : throw new ArgumentOutOfRangeException(nameof(i), $"Nie znaleziono pozycji {i} dla warunków '{warunki}'.");
    }

    /// <summary>Daty w zakresie typu datetime serwera SQL.</summary>
    internal static class Daty
    {
        internal static readonly DateTime Min = new DateTime(1753, 1, 1), Max = new DateTime(9999, 12, 31);
        internal static DateTime Sql(DateTime d) => d < Min ? Min : d > Max ? Max : d;
        internal static long Znacznik(DateTime t) => long.Parse(t.ToString("yyyyMMddHHmmss"));
    }

    /// <summary>Aplikacja kadrowa z wybraną firmą.</summary>
    public class MxKdAplikacja
    {
        /// <summary>Numer seryjny z danych firmy (KD.FIRMA).</summary>
        public string SerialNumber => (string)Baza.Czytaj("SELECT numer_seryjny FROM KD.FIRMA").FirstOrDefault()?[0] ?? "";
        public MxKdFirma WybranaFirma { get; internal set; }
    }

    /// <summary>Firma otwarta przez OpenFirm.</summary>
    public class MxKdFirma
    {
        public MxKdElementy Elementy => new MxKdElementy();
        public MxKdPracownicy Pracownicy => new MxKdPracownicy();
        public MxKdDefinicjeZdarzen DefinicjeZdarzen => new MxKdDefinicjeZdarzen();
        public MxKdWzorceCzasu WzorceCzasu => new MxKdWzorceCzasu();
        public MxKdRodzajeCzasuPracy RodzajeCzasuPracy => new MxKdRodzajeCzasuPracy();

        /// <summary>Importuje dokument kadrowy (XML) z pliku.</summary>
        public void ImportDanychKadrowychZPliku(string sciezka, bool zapisz)
        {
            xmlFormat.DokumentKadrowy.Importuj(sciezka, zapisz);
        }
    }

    public class MxKdPracownicy
    {
        readonly Zapytanie<MxKdPracownik> z = new Zapytanie<MxKdPracownik>("SELECT id FROM KD.PRACOWNICY WHERE {0} ORDER BY id",
            "IdPracownika=id", r => new MxKdPracownik { IdPracownika = Convert.ToInt32(r[0]) });

        public void UstawWarunki(string warunki) => z.Ustaw(warunki);
        public int LiczbaPracownikow => z.Lista.Count;
        public MxKdPracownik this[int index] => z[index];
    }

    public class MxKdPracownik : IMxKdPracownik
    {
        public int IdPracownika { get; internal set; }
        public MxKdDaneKadrowe DaneKadrowe => new MxKdDaneKadrowe(IdPracownika);
        public MxKdKalendarz Kalendarz => new MxKdKalendarz { Prac = IdPracownika };
        public MxKdZdarzenia Zdarzenia => new MxKdZdarzenia(IdPracownika);
    }

    /// <summary>
    /// Dane kadrowe pracownika: element → dane (wiersze, KD.HRV_ROWS.nr) → wartości (okresy, wiersze KD.HRV_ROWS
    /// z pozycjami KD.HRV_ITEMS). Wczytuje okresy nachodzące na okres obowiązywania; zapisuje w ZapiszZmiany.
    /// </summary>
    public class MxKdDaneKadrowe : IMxKdDaneKadrowe
    {
        class Dana { internal int Nr; internal List<WartoscProsta> W = new List<WartoscProsta>(); }

        class Zbior
        {
            internal MxKdElement E;
            internal List<Dana> Dane;
            internal List<WartoscProsta> Usuniete = new List<WartoscProsta>();
            internal int MaxNr;
        }

        readonly int prac;
        DateTime od = Daty.Min, @do = Daty.Max;
        readonly List<Zbior> zbiory = new List<Zbior>();

        internal MxKdDaneKadrowe(int prac) { this.prac = prac; }

        public void DataObowiazywania(DateTime DataOd, DateTime DataDo)
        {
            od = Daty.Sql(DataOd);
            @do = Daty.Sql(DataDo);
            foreach (var z in zbiory) z.Dane = null;
        }

        public void DodajElement(object pVal)
        {
            var el = Baza.Czytaj($"SELECT {MxKdElement.Kolumny} FROM KD.SKLADNIKI s WHERE s.nazwa = @p0", Convert.ToString(pVal));
            if (el.Count == 0) throw new ArgumentException($"Nie ma elementu kadrowego '{pVal}'.");
            zbiory.Add(new Zbior { E = new MxKdElement(el[0]) });
        }

        public void WyczyscKolekcje() => zbiory.Clear();

        Zbior Z(object e)
        {
            var z = zbiory[Convert.ToInt32(e)];
            if (z.Dane != null) return z;
            int def = z.E.IdElementu;
            var wiersze = Baza.Czytaj("SELECT id, COALESCE(nr, 0), begin_date, end_date FROM KD.HRV_ROWS WHERE employee_id = @p0 AND definition_id = @p1 AND begin_date <= @p3 AND end_date >= @p2 ORDER BY COALESCE(nr, 0), begin_date, id", prac, def, od, @do);
            var pozycje = Baza.Czytaj("SELECT i.row_id, i.definition_id, i.strvalue, i.element FROM KD.HRV_ITEMS i JOIN KD.HRV_ROWS r ON r.id = i.row_id WHERE r.employee_id = @p0 AND r.definition_id = @p1", prac, def);
            z.MaxNr = Convert.ToInt32(Baza.Czytaj("SELECT MAX(COALESCE(nr, 0)) FROM KD.HRV_ROWS WHERE employee_id = @p0 AND definition_id = @p1", prac, def)[0][0] ?? -1);
            z.Dane = new List<Dana>();
            z.Usuniete.Clear();
            foreach (var r in wiersze)
            {
                int nr = Convert.ToInt32(r[1]);
                if (z.Dane.Count == 0 || z.Dane[z.Dane.Count - 1].Nr != nr) z.Dane.Add(new Dana { Nr = nr });
                var w = WartoscProsta.Nowa(z.E, (DateTime)r[2], (DateTime)r[3]);
                w.RowId = Convert.ToInt32(r[0]);
                w.Wczytaj(pozycje.Where(p => Convert.ToInt32(p[0]) == w.RowId).ToList());
                z.Dane[z.Dane.Count - 1].W.Add(w);
            }
            return z;
        }

        /// <summary>Zapisuje nowe, zmienione i usunięte wartości; ustawia last_change.</summary>
        public void ZapiszZmiany()
        {
            var gotowe = zbiory.Where(z => z.Dane != null).ToList();
            foreach (var w in gotowe.SelectMany(z => z.Dane.SelectMany(d => d.W)))
                if (w.DataObowiazywaniaOd > w.DataObowiazywaniaDo)
                    throw new ArgumentException($"Wartość elementu '{w.E.Nazwa}': data od {w.DataObowiazywaniaOd:yyyy-MM-dd} jest późniejsza niż data do {w.DataObowiazywaniaDo:yyyy-MM-dd}.");
            foreach (var z in gotowe)
            {
                foreach (var w in z.Usuniete.Where(w => w.RowId > 0))
                {
                    Baza.Wykonaj("DELETE FROM KD.HRV_ITEMS WHERE row_id = @p0", w.RowId);
                    Baza.Wykonaj("DELETE FROM KD.HRV_ROWS WHERE id = @p0", w.RowId);
                }
                z.Usuniete.Clear();
                foreach (var d in z.Dane)
                    foreach (var w in d.W.Where(w => w.RowId == 0 || w.Zmiana))
                    {
                        object[] p = { w.RowId, Daty.Sql(w.DataObowiazywaniaOd), Daty.Sql(w.DataObowiazywaniaDo), DateTime.Now, z.E.IdElementu, prac, w.Zdarzenie, d.Nr };
                        if (w.RowId == 0)
                        {
                            p[0] = w.RowId = Baza.NoweId("KD.HRV_ROWS");
                            Baza.Wykonaj("INSERT INTO KD.HRV_ROWS (id, begin_date, end_date, last_change, definition_id, employee_id, event_id, nr) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", p);
                        }
                        else
                        {
                            Baza.Wykonaj("UPDATE KD.HRV_ROWS SET begin_date = @p1, end_date = @p2, last_change = @p3 WHERE id = @p0", p.Take(4).ToArray());
                            Baza.Wykonaj("DELETE FROM KD.HRV_ITEMS WHERE row_id = @p0", w.RowId);
                        }
                        foreach (var (def, tekst, el) in w.Pozycje())
                            Baza.Wykonaj("INSERT INTO KD.HRV_ITEMS (row_id, employee_id, definition_id, strvalue, element) VALUES (@p0, @p1, @p2, @p3, @p4)", w.RowId, prac, def, tekst, el);
                        w.Zmiana = false;
                    }
            }
        }

        public int this[object Element] => Z(Element).Dane.Count;

        public int get_LiczbaWartosci(object Element, int NumerDanej)
        {
            var z = Z(Element);
            return NumerDanej >= 0 && NumerDanej < z.Dane.Count ? z.Dane[NumerDanej].W.Count : 0;
        }

        public IMxKdWartoscKadrowa get_WartoscKadrowa(object Element, int NumerDanej, int numerwartosci) => Z(Element).Dane[NumerDanej].W[numerwartosci];

        public IMxKdWartoscKadrowa DodajDanaKadrowa(object Element, DateTime DataOd, DateTime DataDo)
        {
            var z = Z(Element);
            var d = new Dana { Nr = ++z.MaxNr };
            z.Dane.Add(d);
            return Dodaj(z, d, DataOd, DataDo);
        }

        /// <summary>Dodaje wartość do danej <paramref name="NumerDanej"/>; spoza zakresu (np. -1) — do nowej danej.</summary>
        public IMxKdWartoscKadrowa DodajWartoscKadrowa(object Element, int NumerDanej, DateTime DataOd, DateTime DataDo)
        {
            var z = Z(Element);
            return NumerDanej >= 0 && NumerDanej < z.Dane.Count ? Dodaj(z, z.Dane[NumerDanej], DataOd, DataDo) : DodajDanaKadrowa(Element, DataOd, DataDo);
        }

        static IMxKdWartoscKadrowa Dodaj(Zbior z, Dana d, DateTime od, DateTime @do)
        {
            var w = WartoscProsta.Nowa(z.E, od, @do);
            d.W.Add(w);
            return w;
        }

        public void UsunWartoscKadrowa(object Element, int NumerDanej, int numerwartosci)
        {
            var z = Z(Element);
            z.Usuniete.Add(z.Dane[NumerDanej].W[numerwartosci]);
            z.Dane[NumerDanej].W.RemoveAt(numerwartosci);
        }

        public void UsunDanaKadrowa(object Element, int numerwartosci)
        {
            var z = Z(Element);
            z.Usuniete.AddRange(z.Dane[numerwartosci].W);
            z.Dane.RemoveAt(numerwartosci);
        }

        public bool EdycjaDanychWZamknietymOkresie { get; set; }
    }

    /// <summary>Wartość kadrowa (okres z wartością); wartość tekstowa jak w KD.HRV_ITEMS.strvalue.</summary>
    internal class WartoscProsta : IMxKdWartoscKadrowa
    {
        internal MxKdElement E;
        internal WartoscProsta Grupa;
        internal int RowId;
        internal int? Zdarzenie, Pozycja;
        internal bool Zmiana;
        internal string Tekst;
        DateTime od, @do;

        internal static WartoscProsta Nowa(MxKdElement e, DateTime od, DateTime @do)
        {
            var w = e.Zgrupowany ? new WartoscGrupy(e) : e.Slownikowy ? new WartoscSlownika() : new WartoscProsta();
            w.E = e;
            w.od = od;
            w.@do = @do;
            return w;
        }

        public DateTime DataObowiazywaniaOd { get => od; set { od = value; Zmien(); } }
        public DateTime DataObowiazywaniaDo { get => @do; set { @do = value; Zmien(); } }
        public virtual MxKdTypWartosciKadrowej TypWartosci => MxKdTypWartosciKadrowej.MxKdWartoscKadrowa;
        public virtual dynamic Wartosc { get => E.Odczytaj(Tekst); set { Tekst = E.Zapisz(value); Zmien(); } }

        protected void Zmien() => (Grupa ?? this).Zmiana = true;

        /// <summary>Pozycje KD.HRV_ITEMS wiersza: row_id, definition_id, strvalue, element.</summary>
        internal virtual void Wczytaj(List<object[]> poz)
        {
            var p = poz.FirstOrDefault(x => Convert.ToInt32(x[1]) == E.IdElementu) ?? poz.FirstOrDefault();
            Tekst = (string)p?[2];
            Pozycja = p?[3] == null ? (int?)null : Convert.ToInt32(p[3]);
        }

        internal virtual IEnumerable<(int, string, int?)> Pozycje()
        {
            if (Tekst != null || Pozycja != null) yield return (E.IdElementu, Tekst, Pozycja);
        }
    }

    /// <summary>Wartość wybierana ze słownika elementu (NumerWartosc = pozycja w słowniku).</summary>
    internal class WartoscSlownika : WartoscProsta, IMxKdWartoscKadrowaSlownik
    {
        public MxKdSlownik Slownik => new MxKdSlownik { IdSlownika = E.IdSlownika };
        public override MxKdTypWartosciKadrowej TypWartosci => MxKdTypWartosciKadrowej.MxKdWartoscSlownikowa;

        public int NumerWartosc
        {
            get => Slowniki.Pozycje(E.IdSlownika).FindIndex(x => x.Id == Pozycja);
            set
            {
                var p = Slowniki.Pozycje(E.IdSlownika);
                bool jest = value >= 0 && value < p.Count;
                Pozycja = jest ? p[value].Id : (int?)null;
                Tekst = jest ? p[value].Wartosc : null;
                Zmien();
            }
        }

        public override dynamic Wartosc
        {
            get => Tekst ?? "";
            set
            {
                string s = Convert.ToString(value);
                int n = string.IsNullOrEmpty(s) ? -1 : Slowniki.Pozycje(E.IdSlownika).FindIndex(x => string.Equals(x.Wartosc, s, StringComparison.OrdinalIgnoreCase));
                if (n < 0 && !string.IsNullOrEmpty(s)) throw new ArgumentException($"Wartości '{s}' nie ma w słowniku elementu '{E.Nazwa}'.");
                NumerWartosc = n;
            }
        }

        internal override void Wczytaj(List<object[]> poz)
        {
            base.Wczytaj(poz);
            if (Pozycja != null) Tekst = Slowniki.Pozycje(E.IdSlownika).FirstOrDefault(x => x.Id == Pozycja).Wartosc ?? Tekst;
        }
    }

    /// <summary>Wartość elementu zgrupowanego: po jednej wartości na element grupy (KD.PARAM_FORM).</summary>
    internal class WartoscGrupy : WartoscProsta, IMxKdWartoscKadrowaZgrupowana
    {
        readonly List<WartoscProsta> cz;

        internal WartoscGrupy(MxKdElement e)
        {
            cz = e.Czlonkowie.Select(c => { var w = Nowa(c, default, default); w.Grupa = this; return w; }).ToList();
        }

        public override MxKdTypWartosciKadrowej TypWartosci => MxKdTypWartosciKadrowej.MxKdWartoscZgrupowana;
        public int LiczbaElementow => cz.Count;
        public MxKdElement this[int Index] => cz[Index].E;
        public IMxKdWartoscKadrowa get_Wartosc(int NrElem) => cz[NrElem];

        public override dynamic Wartosc
        {
            get => string.Join("; ", cz.Select(w => Convert.ToString(w.Wartosc)));
            set => throw new NotSupportedException($"Element '{E.Nazwa}' jest zgrupowany: wartości mają jego elementy.");
        }

        internal override void Wczytaj(List<object[]> poz)
        {
            foreach (var w in cz) w.Wczytaj(poz.Where(x => Convert.ToInt32(x[1]) == w.E.IdElementu).ToList());
        }

        internal override IEnumerable<(int, string, int?)> Pozycje() => cz.SelectMany(w => w.Pozycje());
    }

    public class MxKdElementy
    {
        readonly Zapytanie<MxKdElement> z = new Zapytanie<MxKdElement>($"SELECT {MxKdElement.Kolumny} FROM KD.SKLADNIKI s WHERE {{0}} ORDER BY s.id",
            "typ=s.typ,ElementUkryty=s.ukryty,IdElementu=s.id,Nazwa=s.nazwa", r => new MxKdElement(r));

        public void UstawWarunki(string warunki) => z.Ustaw(warunki);
        public int LiczbaElementow => z.Lista.Count;
        public MxKdElement this[int index] => z[index];
    }

    /// <summary>Element (składnik) z KD.SKLADNIKI; elementy grupy z KD.PARAM_FORM (typ_formuly = 1).</summary>
    public class MxKdElement : IMxKdElement
    {
        internal const string Kolumny = "s.id, s.nazwa, s.opis, s.id_slownik, s.typ, s.typ_parametru";
        List<MxKdElement> cz;

        internal MxKdElement(object[] r)
        {
            IdElementu = Convert.ToInt32(r[0]);
            Nazwa = (string)r[1];
            Opis = (string)r[2];
            IdSlownika = Convert.ToInt32(r[3] ?? 0);
            Typ = (MxKdTypElementu)Convert.ToInt32(r[4] ?? 5);
            TypParametru = (MxKdTypParametruElementu)Convert.ToInt32(r[5] ?? 0);
        }

        public int IdElementu { get; }
        public string Nazwa { get; }
        public string Opis { get; }
        public MxKdTypElementu Typ { get; }
        public MxKdTypParametruElementu TypParametru { get; }
        public int IdSlownika { get; }
        public int LiczbaElementowPowiazanych => Czlonkowie.Count;
        public MxKdElement this[int Index] => Czlonkowie[Index];

        internal List<MxKdElement> Czlonkowie => cz ?? (cz = Baza.Czytaj($"SELECT {Kolumny} FROM KD.PARAM_FORM f JOIN KD.SKLADNIKI s ON s.id = f.id_parametru WHERE f.id_skladnika = @p0 AND f.typ_formuly = 1 ORDER BY f.nr_parametru", IdElementu)
            .Select(r => new MxKdElement(r)).ToList());

        internal bool Zgrupowany => Typ == MxKdTypElementu.MxKdElementZgrupowany || Typ == MxKdTypElementu.MxKdElementKadrowyZgrupowany;
        internal bool Slownikowy => TypParametru == MxKdTypParametruElementu.MxKdParametrElementuSlownik && IdSlownika > 0;
        bool Liczba => TypParametru == MxKdTypParametruElementu.MxKdParametrElementuUlamek || TypParametru == MxKdTypParametruElementu.MxKdParametrElementuPusty;

        /// <summary>Wartość do odczytu: liczba dla ułamków, tekst (daty jako yyyy-MM-dd) dla reszty.</summary>
        internal object Odczytaj(string s) => s == null ? "" : Liczba ? (object)double.Parse(s, CultureInfo.InvariantCulture)
            : TypParametru == MxKdTypParametruElementu.MxKdParametrElementuData && DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d.ToString("yyyy-MM-dd") : s;

        /// <summary>Sprawdza wartość wg typu parametru (liczby i daty w kulturze serwera) i zwraca tekst do zapisu.</summary>
        internal string Zapisz(object v)
        {
            string s = Convert.ToString(v, CultureInfo.CurrentCulture);
            if (string.IsNullOrEmpty(s)) return null;
            if (Liczba) return double.Parse(s, NumberStyles.Float, CultureInfo.CurrentCulture).ToString("R", CultureInfo.InvariantCulture);
            if (TypParametru == MxKdTypParametruElementu.MxKdParametrElementuData) return DateTime.Parse(s, CultureInfo.CurrentCulture).ToString("yyyy-MM-dd");
            return s;
        }
    }

    public class MxKdSlownik
    {
        public int IdSlownika { get; internal set; }
        public int LiczbaPozycji => Slowniki.Pozycje(IdSlownika).Count;
    }

    public class MxKdDefinicjeZdarzen
    {
        readonly Zapytanie<MxKdDefinicjaZdarzenia> z = new Zapytanie<MxKdDefinicjaZdarzenia>("SELECT id FROM KD.DEF_ZDARZEN WHERE {0} ORDER BY id",
            "Nazwa=nazwa,IdDefinicji=id", r => new MxKdDefinicjaZdarzenia { Id = Convert.ToInt32(r[0]) });

        public void UstawWarunki(string warunki) => z.Ustaw(warunki);
        public MxKdDefinicjaZdarzenia this[int index] => z[index];
    }

    public class MxKdDefinicjaZdarzenia
    {
        internal int Id { get; set; }
    }

    /// <summary>Zdarzenia pracownika (KD.INST_ZDARZEN, kalendarz = pracownik).</summary>
    public class MxKdZdarzenia
    {
        readonly int prac;
        readonly Zapytanie<MxKdZdarzenie> z;

        internal MxKdZdarzenia(int prac)
        {
            this.prac = prac;
            z = new Zapytanie<MxKdZdarzenie>("SELECT id FROM KD.INST_ZDARZEN WHERE kalendarz = @p0 AND ukryte IS NULL AND data_poc <= @p2 AND data_kon >= @p1 AND {0} ORDER BY data_poc, id",
                "IdZdarzenia=id", r => new MxKdZdarzenie { Id = Convert.ToInt32(r[0]) }, prac, Daty.Min, Daty.Max);
        }

        /// <summary>Tworzy zdarzenie dniowe.</summary>
        public MxKdZdarzenie this[MxKdDefinicjaZdarzenia definicja, DateTime od, DateTime @do, int opcje]
            => MxKdZdarzenie.Nowe(prac, definicja, od.Date, @do.Date, false);

        /// <summary>Tworzy zdarzenie godzinowe.</summary>
        public MxKdZdarzenie get_NoweZdarzenieGodz(MxKdDefinicjaZdarzenia definicja, DateTime od, DateTime @do, int opcje)
            => MxKdZdarzenie.Nowe(prac, definicja, od, @do, true);

        public void UstawWarunki(string warunki) => z.Ustaw(warunki);

        public void UstawOkres(DateTime od, DateTime @do)
        {
            z.Stale[1] = Daty.Sql(od);
            z.Stale[2] = Daty.Sql(@do);
            z.Odswiez();
        }

        public int LiczbaZdarzen => z.Lista.Count;

        public void UsunZdarzenie(ref object index)
        {
            Baza.Wykonaj("DELETE FROM KD.INST_ZDARZEN WHERE id = @p0", z[Convert.ToInt32(index)].Id);
            z.Odswiez();
        }
    }

    /// <summary>Zdarzenie; godziny jak w KD.INST_ZDARZEN: h*256+min, +128 gdy koniec następnego dnia.</summary>
    public class MxKdZdarzenie
    {
        internal int Id;
        bool godz;
        DateTime od, @do;

        public Guid Guid { get; internal set; }
        public DateTime CzasOd { get => od; set { od = value; Zapisz(); } }
        public DateTime CzasDo { get => @do; set { @do = value; Zapisz(); } }

        internal static MxKdZdarzenie Nowe(int prac, MxKdDefinicjaZdarzenia d, DateTime od, DateTime @do, bool godz)
        {
            if (d == null) throw new ArgumentNullException(nameof(d), "Brak definicji zdarzenia.");
            var z = new MxKdZdarzenie { Id = Baza.NoweId("KD.INST_ZDARZEN"), Guid = Guid.NewGuid(), godz = godz, od = od, @do = @do };
            z.Sprawdz();
            Baza.Wykonaj("INSERT INTO KD.INST_ZDARZEN (data_poc, czas_poc, data_kon, czas_kon, id, zdarzenie, kalendarz, Guid, czas_utw) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                z.Pola().Concat(new object[] { z.Id, d.Id, prac, z.Guid.ToString(), DateTime.Now }).ToArray());
            return z;
        }

        void Sprawdz()
        {
            if (od > @do) throw new ArgumentException($"Początek zdarzenia ({od}) jest po jego końcu ({@do}).");
        }

        static short Czas(DateTime t) => (short)(t.Hour * 256 + t.Minute);

        object[] Pola() => godz
            ? new object[] { od.Date, Czas(od), od.Date, (short)(Czas(@do) + (@do.Date > od.Date ? 128 : 0)) }
            : new object[] { od.Date, (short)0, @do.Date, (short)0 };

        void Zapisz()
        {
            Sprawdz();
            Baza.Wykonaj("UPDATE KD.INST_ZDARZEN SET data_poc = @p0, czas_poc = @p1, data_kon = @p2, czas_kon = @p3 WHERE id = @p4", Pola().Concat(new object[] { Id }).ToArray());
        }
    }

    /// <summary>Kalendarz pracownika: wzorce czasu nakładane w KD.INST_SCH_CZAS (czas_utw jako liczba yyyyMMddHHmmss).</summary>
    public class MxKdKalendarz
    {
        internal int Prac;

        public MxKdDzien this[DateTime dzien] => new MxKdDzien(Prac, dzien.Date);

        /// <summary>Nakłada wzorzec czasu na kalendarz w okresie [od, do]; offset = (dzień tygodnia startu &lt;&lt; 8) | dni od startu cyklu do <paramref name="od"/>.</summary>
        public void InicjalizacjaKalendarza(DateTime od, DateTime @do, MxKdWzorzecCzasu wzorzec, MxKdDzienTygodnia start, int priorytet)
        {
            int d = (int)start, offset = d == 0 ? 0 : d * 256 + (((int)od.DayOfWeek + 6) % 7 + 1 - d + 7) % 7;
            Naloz(Prac, wzorzec?.Id, od.Date, @do.Date, offset, priorytet);
        }

        internal static void Naloz(int prac, int? wzorzec, DateTime od, DateTime @do, int offset, int priorytet)
        {
            if (wzorzec == null) throw new ArgumentNullException(nameof(wzorzec), "Brak wzorca czasu.");
            if (od > @do) throw new ArgumentException($"Początek okresu ({od:yyyy-MM-dd}) jest po jego końcu ({@do:yyyy-MM-dd}).");
            var t = DateTime.Now;
            Baza.Wykonaj("INSERT INTO KD.INST_SCH_CZAS (wzorzec, kalendarz, priorytet, data_utw, offset, data_poc, data_kon, czas_utw) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                wzorzec, prac, priorytet, t, (short)offset, od, @do, Daty.Znacznik(t));
        }
    }

    /// <summary>Dzień kalendarza: obowiązujący wzorzec (najwyższy priorytet, najnowszy) i własne godziny pracy.</summary>
    public class MxKdDzien
    {
        /// <summary>Wzorce pracownika (@p0), jego grup (KD.KWP_ITEMS) i wspólne (0) obejmujące dzień @p1.</summary>
        internal const string Obejmuje = @"(i.kalendarz = @p0 OR i.kalendarz = 0 OR i.kalendarz IN (SELECT wzorzec FROM KD.KWP_ITEMS WHERE pracownik = @p0 AND data_poc <= @p1 AND data_kon >= @p1))
            AND i.data_poc <= @p1 AND i.data_kon >= @p1";
        readonly int prac;
        readonly DateTime dzien;
        MxKdHarmonogramPracy hp;

        internal MxKdDzien(int prac, DateTime dzien) { this.prac = prac; this.dzien = dzien; }

        object[] Wzorzec() => Baza.Czytaj($@"SELECT i.priorytet, i.offset, i.data_poc, s.id, s.typ, s.poc, s.kon FROM KD.INST_SCH_CZAS i JOIN KD.SCH_CZAS s ON s.id = i.wzorzec
            WHERE {Obejmuje} ORDER BY i.priorytet DESC, i.czas_utw DESC", prac, dzien).FirstOrDefault();

        public MxKdHarmonogramPracy HarmonogramPracy => hp ?? (hp = new MxKdHarmonogramPracy(prac, dzien));

        /// <summary>Dzień z godzinami (poc &lt;&gt; kon) wg obowiązującego wzorca; dla cyklu (typ &lt;= 0) pozycja w KD.LISTY.</summary>
        public bool JestRoboczy
        {
            get
            {
                if (HarmonogramPracy.IloscPozycji > 0) return true;
                var w = Wzorzec();
                if (w == null) return false;
                if (Convert.ToInt32(w[4]) <= 0)
                {
                    int dlugosc = Convert.ToInt32(Baza.Czytaj("SELECT COUNT(*) FROM KD.LISTY WHERE id_owner = @p0", w[3])[0][0]);
                    if (dlugosc == 0) return false;
                    int dni = (dzien - ((DateTime)w[2]).AddDays(-(Convert.ToInt32(w[1]) % 256))).Days;
                    w = Baza.Czytaj("SELECT 0, 0, 0, 0, 0, s.poc, s.kon FROM KD.LISTY l JOIN KD.SCH_CZAS s ON s.id = l.id_elem WHERE l.id_owner = @p0 AND l.position = @p1",
                        w[3], ((dni % dlugosc) + dlugosc) % dlugosc + 1).FirstOrDefault();
                }
                return w != null && Convert.ToInt32(w[5]) != Convert.ToInt32(w[6]);
            }
        }

        public int PriorytetInicjalizacji => Convert.ToInt32(Wzorzec()?[0] ?? 0);

        public void UsatwWzorzecDznia(MxKdWzorzecCzasu wzorzec, int priorytet) => MxKdKalendarz.Naloz(prac, wzorzec?.Id, dzien, dzien, 0, priorytet);
    }

    /// <summary>
    /// Własne godziny dnia: wiersz KD.SCH_CZAS typu -1 nałożony na ten dzień (KD.INST_SCH_CZAS, priorytet ponad innymi),
    /// pozycje w KD.LISTY wskazują wiersze typu 1 (poc, kon = godz.*256+min, kon &lt; poc: koniec następnego dnia; rodzaj).
    /// </summary>
    public class MxKdHarmonogramPracy
    {
        class Pozycja { internal int Rodzaj; internal short Poc, Kon; }

        readonly int prac;
        readonly DateTime dzien;
        int wlasny;
        bool zmiana;
        List<Pozycja> poz;

        internal MxKdHarmonogramPracy(int prac, DateTime dzien) { this.prac = prac; this.dzien = dzien; }

        List<Pozycja> Poz
        {
            get
            {
                if (poz != null) return poz;
                wlasny = Convert.ToInt32(Baza.Czytaj("SELECT s.id FROM KD.INST_SCH_CZAS i JOIN KD.SCH_CZAS s ON s.id = i.wzorzec WHERE i.kalendarz = @p0 AND i.data_poc = @p1 AND i.data_kon = @p1 AND s.typ = -1 ORDER BY i.czas_utw DESC",
                    prac, dzien).FirstOrDefault()?[0] ?? 0);
                return poz = Baza.Czytaj("SELECT e.rodzaj, e.poc, e.kon FROM KD.LISTY l JOIN KD.SCH_CZAS e ON e.id = l.id_elem WHERE l.id_owner = @p0 ORDER BY l.position", wlasny)
                    .Select(r => new Pozycja { Rodzaj = Convert.ToInt32(r[0] ?? 0), Poc = Convert.ToInt16(r[1]), Kon = Convert.ToInt16(r[2]) }).ToList();
            }
        }

        public int IloscPozycji => Poz.Count;

        public void UsunCzasPracy(int index)
        {
            Poz.RemoveAt(index);
            zmiana = true;
        }

        /// <summary>Godziny <paramref name="od"/>–<paramref name="do"/> tego dnia; koniec następnego dnia wg <paramref name="godziny"/>.</summary>
        public void DodajCzasPracy(DateTime od, DateTime @do, MxKdRodzajCzasuPracy rodzaj, MxKdGodziny godziny)
        {
            int dalej = godziny == MxKdGodziny.MxKdZNastepnegoDnia || godziny == MxKdGodziny.MxKdZNastepnegoDniaAll ? 1 : 0;
            DateTime p = dzien + od.TimeOfDay, k = dzien.AddDays(dalej) + @do.TimeOfDay;
            if (k <= p || k > p.AddDays(1)) throw new ArgumentException($"Nieprawidłowy czas pracy {p} – {k}.");
            Poz.Add(new Pozycja { Rodzaj = rodzaj.Id, Poc = (short)(p.Hour * 256 + p.Minute), Kon = (short)(k.Hour * 256 + k.Minute) });
            zmiana = true;
        }

        public void ZapiszZmiany()
        {
            if (!zmiana) return;
            var t = DateTime.Now;
            long zn = Daty.Znacznik(t);
            if (wlasny != 0)
            {
                Baza.Wykonaj("DELETE FROM KD.SCH_CZAS WHERE id IN (SELECT id_elem FROM KD.LISTY WHERE id_owner = @p0)", wlasny);
                Baza.Wykonaj("DELETE FROM KD.LISTY WHERE id_owner = @p0", wlasny);
            }
            if (Poz.Count == 0 && wlasny != 0)
            {
                Baza.Wykonaj("DELETE FROM KD.INST_SCH_CZAS WHERE wzorzec = @p0", wlasny);
                Baza.Wykonaj("DELETE FROM KD.SCH_CZAS WHERE id = @p0", wlasny);
                wlasny = 0;
            }
            if (Poz.Count > 0)
            {
                int prio = Convert.ToInt32(Baza.Czytaj($"SELECT MAX(i.priorytet) FROM KD.INST_SCH_CZAS i WHERE {MxKdDzien.Obejmuje} AND i.wzorzec <> @p2", prac, dzien, wlasny)[0][0] ?? 0) + 1;
                if (wlasny == 0)
                {
                    wlasny = Baza.NoweId("KD.SCH_CZAS");
                    Baza.Wykonaj("INSERT INTO KD.SCH_CZAS (id, typ, poc, kon, czas_utw) VALUES (@p0, -1, 0, 0, @p1)", wlasny, zn);
                    MxKdKalendarz.Naloz(prac, wlasny, dzien, dzien, 0, prio);
                }
                else
                {
                    Baza.Wykonaj("UPDATE KD.SCH_CZAS SET czas_utw = @p1 WHERE id = @p0", wlasny, zn);
                    Baza.Wykonaj("UPDATE KD.INST_SCH_CZAS SET priorytet = @p1, data_utw = @p2, czas_utw = @p3 WHERE wzorzec = @p0", wlasny, prio, t, zn);
                }
                for (int i = 0; i < Poz.Count; i++)
                {
                    int id = Baza.NoweId("KD.SCH_CZAS");
                    Baza.Wykonaj("INSERT INTO KD.SCH_CZAS (id, typ, poc, kon, rodzaj, czas_utw) VALUES (@p0, 1, @p1, @p2, @p3, @p4)", id, Poz[i].Poc, Poz[i].Kon, Poz[i].Rodzaj, zn);
                    Baza.Wykonaj("INSERT INTO KD.LISTY (id_owner, id_elem, position) VALUES (@p0, @p1, @p2)", wlasny, id, i + 1);
                }
            }
            zmiana = false;
        }
    }

    /// <summary>Wzorce czasu pracy: nazwane wiersze KD.SCH_CZAS.</summary>
    public class MxKdWzorceCzasu
    {
        readonly Zapytanie<MxKdWzorzecCzasu> z = new Zapytanie<MxKdWzorzecCzasu>("SELECT id FROM KD.SCH_CZAS WHERE nazwa IS NOT NULL AND {0} ORDER BY id",
            "IdWzorcaCzasu=id,Nazwa=nazwa", r => new MxKdWzorzecCzasu { Id = Convert.ToInt32(r[0]) });

        public void UstawWarunki(string warunki) => z.Ustaw(warunki);
        public int LiczbaWzorcow => z.Lista.Count;
        public MxKdWzorzecCzasu this[int index] => z[index];
    }

    public class MxKdWzorzecCzasu
    {
        internal int Id { get; set; }
    }

    /// <summary>Rodzaje czasu pracy (KD.RODZAJE_CZASU).</summary>
    public class MxKdRodzajeCzasuPracy
    {
        readonly Zapytanie<MxKdRodzajCzasuPracy> z = new Zapytanie<MxKdRodzajCzasuPracy>("SELECT id FROM KD.RODZAJE_CZASU WHERE {0} ORDER BY id",
            "Nazwa=nazwa,IdRodzaju=id", r => new MxKdRodzajCzasuPracy { Id = Convert.ToInt32(r[0]) });

        public void UstawWarunki(string warunki) => z.Ustaw(warunki);
        public MxKdRodzajCzasuPracy this[int index] => z[index];
    }

    public class MxKdRodzajCzasuPracy
    {
        internal int Id { get; set; }
    }
}

namespace mxKD.xmlFormat
{
    using System.Xml.Linq;

    /// <summary>Dokument kadrowy (hr-document): wypłaty (payment) zapisywane jako wartości elementu, którego element grupy nosi nazwę atrybutu.</summary>
    internal static class DokumentKadrowy
    {
        internal static void Importuj(string sciezka, bool zapisz)
        {
            var doc = XDocument.Load(sciezka).Root;
            var slo = doc.Element("dictionary");
            XElement Def(string tag, string id) => slo?.Elements(tag).FirstOrDefault(e => (string)e.Attribute("id") == id)
                ?? throw new FormatException($"Dokument kadrowy: brak <{tag} id=\"{id}\"> w słowniku.");
            var dane = new List<MxKdDaneKadrowe>();
            foreach (var unit in doc.Element("data")?.Elements("unit") ?? Enumerable.Empty<XElement>())
            {
                int prac = int.Parse(Def("calendar", (string)unit.Attribute("calendar")).Element("id").Value);
                if (Baza.Czytaj("SELECT id FROM KD.PRACOWNICY WHERE id = @p0", prac).Count == 0) throw new ArgumentException($"Dokument kadrowy: nie ma pracownika {prac}.");
                foreach (var hist in unit.Elements("component").Elements("history"))
                {
                    int? umowa = null;
                    string guid = ((string)hist.Element("transaction")?.Attribute("guid") ?? "").Trim('{', '}');
                    if (guid != "")
                        umowa = Convert.ToInt32(Baza.Czytaj("SELECT item FROM KD.GUIDS WHERE guid = @p0 AND type = 3", Guid.Parse(guid).ToString()).FirstOrDefault()?[0]
                            ?? throw new ArgumentException($"Dokument kadrowy: nie ma umowy {guid}."));
                    foreach (var pay in hist.Elements("payment"))
                    {
                        var data = DateTime.Parse((string)pay.Attribute("date"), CultureInfo.InvariantCulture);
                        foreach (var val in pay.Elements("value"))
                        {
                            string atr = Def("attribute", (string)val.Attribute("id")).Element("name").Value;
                            var def = Baza.Czytaj("SELECT g.nazwa FROM KD.PARAM_FORM f JOIN KD.SKLADNIKI s ON s.id = f.id_parametru JOIN KD.SKLADNIKI g ON g.id = f.id_skladnika WHERE s.nazwa = @p0 AND f.typ_formuly = 1 ORDER BY g.id", atr).FirstOrDefault()
                                ?? throw new ArgumentException($"Dokument kadrowy: żaden element nie ma atrybutu '{atr}'.");
                            var dk = new MxKdDaneKadrowe(prac);
                            dk.DodajElement(def[0]);
                            var w = (WartoscGrupy)dk.DodajDanaKadrowa(0, data, data);
                            w.Zdarzenie = umowa;
                            int i = Enumerable.Range(0, w.LiczbaElementow).First(n => string.Equals(w[n].Nazwa, atr, StringComparison.OrdinalIgnoreCase));
                            w.get_Wartosc(i).Wartosc = val.Value;
                            dane.Add(dk);
                        }
                    }
                }
            }
            if (zapisz) dane.ForEach(d => d.ZapiszZmiany());
        }
    }
}
