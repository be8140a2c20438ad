// Stand-in for the HR system's SDK: the mxKD object model over the firm database
// (only compiles for now; behaviour comes in issue 4).
using System;

namespace mxKD
{
    /// <summary>Aplikacja kadrowa z wybraną firmą.</summary>
    public class MxKdAplikacja
    {
        public string SerialNumber => throw new NotImplementedException();
        public MxKdFirma WybranaFirma { get; internal set; }
    }

    /// <summary>Firma otwarta przez OpenFirm.</summary>
    public class MxKdFirma
    {
        public MxKdElementy Elementy => throw new NotImplementedException();
        public MxKdPracownicy Pracownicy => throw new NotImplementedException();
        public MxKdDefinicjeZdarzen DefinicjeZdarzen => throw new NotImplementedException();
        public MxKdWzorceCzasu WzorceCzasu => throw new NotImplementedException();
        public MxKdRodzajeCzasuPracy RodzajeCzasuPracy => throw new NotImplementedException();

        /// <summary>Importuje dokument kadrowy (XML) z pliku.</summary>
        public void ImportDanychKadrowychZPliku(string sciezka, bool zapisz)
        {
            throw new NotImplementedException();
        }
    }

    public class MxKdPracownicy
    {
        public void UstawWarunki(string warunki) { throw new NotImplementedException(); }
        public int LiczbaPracownikow => throw new NotImplementedException();
        public MxKdPracownik this[int index] => throw new NotImplementedException();
    }

    public class MxKdPracownik : IMxKdPracownik
    {
        public int IdPracownika { get; internal set; }
        public MxKdDaneKadrowe DaneKadrowe => throw new NotImplementedException();
        public MxKdKalendarz Kalendarz => throw new NotImplementedException();
        public MxKdZdarzenia Zdarzenia => throw new NotImplementedException();
    }

    public class MxKdDaneKadrowe : IMxKdDaneKadrowe
    {
        public void DataObowiazywania(DateTime DataOd, DateTime DataDo) { throw new NotImplementedException(); }
        public void DodajElement(object pVal) { throw new NotImplementedException(); }
        public void WyczyscKolekcje() { throw new NotImplementedException(); }
        public void ZapiszZmiany() { throw new NotImplementedException(); }
        public int this[object Element] => throw new NotImplementedException();
        public int get_LiczbaWartosci(object Element, int NumerDanej) { throw new NotImplementedException(); }
        public IMxKdWartoscKadrowa get_WartoscKadrowa(object Element, int NumerDanej, int numerwartosci) { throw new NotImplementedException(); }
        public IMxKdWartoscKadrowa DodajDanaKadrowa(object Element, DateTime DataOd, DateTime DataDo) { throw new NotImplementedException(); }
        public IMxKdWartoscKadrowa DodajWartoscKadrowa(object Element, int NumerDanej, DateTime DataOd, DateTime DataDo) { throw new NotImplementedException(); }
        public void UsunWartoscKadrowa(object Element, int NumerDanej, int numerwartosci) { throw new NotImplementedException(); }
        public void UsunDanaKadrowa(object Element, int numerwartosci) { throw new NotImplementedException(); }
        public bool EdycjaDanychWZamknietymOkresie { get; set; }
    }

    public class MxKdElementy
    {
        public void UstawWarunki(string warunki) { throw new NotImplementedException(); }
        public int LiczbaElementow => throw new NotImplementedException();
        public MxKdElement this[int index] => throw new NotImplementedException();
    }

    public class MxKdElement : IMxKdElement
    {
        public int IdElementu { get; internal set; }
        public string Nazwa { get; internal set; }
        public string Opis { get; internal set; }
        public MxKdTypElementu Typ { get; internal set; }
        public MxKdTypParametruElementu TypParametru { get; internal set; }
        public int LiczbaElementowPowiazanych => throw new NotImplementedException();
        public MxKdElement this[int Index] => throw new NotImplementedException();
        public int IdSlownika { get; internal set; }
    }

    public class MxKdSlownik
    {
        public int IdSlownika { get; internal set; }
        public int LiczbaPozycji => throw new NotImplementedException();
    }

    public class MxKdDefinicjeZdarzen
    {
        public void UstawWarunki(string warunki) { throw new NotImplementedException(); }
        public MxKdDefinicjaZdarzenia this[int index] => throw new NotImplementedException();
    }

    public class MxKdDefinicjaZdarzenia
    {
        internal int Id { get; set; }
    }

    /// <summary>Zdarzenia pracownika.</summary>
    public class MxKdZdarzenia
    {
        /// <summary>Tworzy zdarzenie dniowe.</summary>
        public MxKdZdarzenie this[MxKdDefinicjaZdarzenia definicja, DateTime od, DateTime @do, int opcje]
            => throw new NotImplementedException();

        /// <summary>Tworzy zdarzenie godzinowe.</summary>
        public MxKdZdarzenie get_NoweZdarzenieGodz(MxKdDefinicjaZdarzenia definicja, DateTime od, DateTime @do, int opcje)
        {
            throw new NotImplementedException();
        }

        public void UstawWarunki(string warunki) { throw new NotImplementedException(); }
        public void UstawOkres(DateTime od, DateTime @do) { throw new NotImplementedException(); }
        public int LiczbaZdarzen => throw new NotImplementedException();
        public void UsunZdarzenie(ref object index) { throw new NotImplementedException(); }
    }

    public class MxKdZdarzenie
    {
        public Guid Guid { get; internal set; }
        public DateTime CzasOd { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public DateTime CzasDo { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    }

    public class MxKdKalendarz
    {
        public MxKdDzien this[DateTime dzien] => throw new NotImplementedException();

        /// <summary>Nakłada wzorzec czasu na kalendarz w okresie [od, do].</summary>
        public void InicjalizacjaKalendarza(DateTime od, DateTime @do, MxKdWzorzecCzasu wzorzec, MxKdDzienTygodnia start, int priorytet)
        {
            throw new NotImplementedException();
        }
    }

    public class MxKdDzien
    {
        public MxKdHarmonogramPracy HarmonogramPracy => throw new NotImplementedException();
        public bool JestRoboczy => throw new NotImplementedException();
        public int PriorytetInicjalizacji => throw new NotImplementedException();
        public void UsatwWzorzecDznia(MxKdWzorzecCzasu wzorzec, int priorytet) { throw new NotImplementedException(); }
    }

    public class MxKdHarmonogramPracy
    {
        public int IloscPozycji => throw new NotImplementedException();
        public void UsunCzasPracy(int index) { throw new NotImplementedException(); }
        public void DodajCzasPracy(DateTime od, DateTime @do, MxKdRodzajCzasuPracy rodzaj, MxKdGodziny godziny) { throw new NotImplementedException(); }
        public void ZapiszZmiany() { throw new NotImplementedException(); }
    }

    public class MxKdWzorceCzasu
    {
        public void UstawWarunki(string warunki) { throw new NotImplementedException(); }
        public int LiczbaWzorcow => throw new NotImplementedException();
        public MxKdWzorzecCzasu this[int index] => throw new NotImplementedException();
    }

    public class MxKdWzorzecCzasu
    {
        internal int Id { get; set; }
    }

    public class MxKdRodzajeCzasuPracy
    {
        public void UstawWarunki(string warunki) { throw new NotImplementedException(); }
        public MxKdRodzajCzasuPracy this[int index] => throw new NotImplementedException();
    }

    public class MxKdRodzajCzasuPracy
    {
        internal int Id { get; set; }
    }
}

namespace mxKD.xmlFormat
{
    /// <summary>Dokument kadrowy (hr-document) importowany z pliku.</summary>
    internal static class DokumentKadrowy
    {
    }
}
