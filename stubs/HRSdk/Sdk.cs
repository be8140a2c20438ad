// Stand-in for the HR system's SDK: results, opening the firm database (SqlClient) and dictionaries.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using mxKD;

namespace Symfonia.Common.Defs
{
    /// <summary>Wynik operacji SDK.</summary>
    public interface IResult
    {
        bool Success { get; }
        Exception[] Exceptions { get; }
    }

    /// <summary>Wynik zbierający błędy kolejnych operacji.</summary>
    public class CResult : IResult
    {
        private readonly List<Exception> errors = new List<Exception>();

        public CResult(string opName) { OpName = opName; }

        public string OpName { get; }
        public bool Success => errors.Count == 0;
        public Exception[] Exceptions => errors.ToArray();

        public static CResult New(string opName) => new CResult(opName);

        internal static CResult Ok() => new CResult(null);

        internal static CResult Fail(Exception e)
        {
            var r = new CResult(null);
            r.errors.Add(e);
            return r;
        }

        /// <summary>Runs <paramref name="f"/>; an exception becomes a failed result.</summary>
        internal static CResult Run(Action f)
        {
            try { f(); return Ok(); }
            catch (Exception e) { return Fail(e); }
        }

        /// <summary>Dołącza błędy <paramref name="r"/> i zwraca, czy się powiodła.</summary>
        public bool Check(IResult r)
        {
            if (r == null) return false;
            errors.AddRange(r.Exceptions);
            return r.Success;
        }
    }

    public static class SCTUtility
    {
        /// <summary>Rzuca pierwszy błąd wyniku.</summary>
        public static void Verify(IResult r)
        {
            if (!r.Success) throw r.Exceptions[0];
        }
    }

    public interface IIdentifier
    {
        int Id { get; }
        Guid Guid { get; }
    }

    public class CIdentifier : IIdentifier
    {
        public CIdentifier(int id, Guid guid) { Id = id; Guid = guid; }
        public CIdentifier(Guid guid) : this(0, guid) { }

        public int Id { get; }
        public Guid Guid { get; }
    }
}

namespace Symfonia.Common.Application
{
    public static class FTemporaryOnlineLicencing
    {
        public static class Settings
        {
            public static bool Online { get; set; }
        }
    }
}

namespace Forte.Kadry.KDFAppServices
{
    using Symfonia.Common.Defs;

    /// <summary>Otwarcie firmy (bazy kadrowej) dla całego procesu.</summary>
    public static class FKDFAppServices
    {
        internal static string ConnectionString;

        public static IResult EnterInstance(string appName, string shortName, string code, bool a, bool b)
        {
            return CResult.Ok();
        }

        /// <summary>Łączy się z bazą firmy i sprawdza, że to baza kadrowa (KD.FIRMA).</summary>
        public static IResult OpenFirm(string server, string database, string user, string password, bool integrated)
        {
            var cs = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, IntegratedSecurity = integrated };
            if (!integrated) { cs.UserID = user; cs.Password = password; }
            return CResult.Run(() =>
            {
                Baza.CzytajZ(cs.ConnectionString, "SELECT numer_seryjny FROM KD.FIRMA");
                ConnectionString = cs.ConnectionString;
            });
        }

        public static IResult CloseFirm()
        {
            ConnectionString = null;
            return CResult.Ok();
        }
    }

    /// <summary>Krótkie połączenia SqlClient z bazą otwartej firmy; wartości zawsze jako parametry @p0, @p1...</summary>
    internal static class Baza
    {
        static SqlCommand Polecenie(SqlConnection c, string sql, object[] p)
        {
            var cmd = new SqlCommand(sql, c) { CommandTimeout = 120 };
            for (int i = 0; i < p.Length; i++) cmd.Parameters.AddWithValue("p" + i, p[i] ?? DBNull.Value);
            return cmd;
        }

        internal static List<object[]> CzytajZ(string cs, string sql, params object[] p)
        {
            var r = new List<object[]>();
            using (var c = new SqlConnection(cs))
            {
                c.Open();
                using (var rd = Polecenie(c, sql, p).ExecuteReader())
                    while (rd.Read())
                    {
                        var w = new object[rd.FieldCount];
                        rd.GetValues(w);
                        for (int i = 0; i < w.Length; i++) if (w[i] is DBNull) w[i] = null;
                        r.Add(w);
                    }
            }
            return r;
        }

        internal static List<object[]> Czytaj(string sql, params object[] p) => CzytajZ(Firma(), sql, p);

        internal static int Wykonaj(string sql, params object[] p)
        {
            using (var c = new SqlConnection(Firma()))
            {
                c.Open();
                return Polecenie(c, sql, p).ExecuteNonQuery();
            }
        }

        /// <summary>Następny wolny identyfikator w kolumnie <paramref name="kol"/>.</summary>
        internal static int NoweId(string tabela, string kol = "id")
            => Convert.ToInt32(Czytaj($"SELECT MAX({kol}) FROM {tabela}")[0][0] ?? 0) + 1;

        static string Firma() => FKDFAppServices.ConnectionString ?? throw new InvalidOperationException("Firma nie została otwarta.");
    }
}

namespace Forte.Kadry.KDFAppCOMServer
{
    using Forte.Kadry.KDFAppServices;
    using Symfonia.Common.Defs;

    public static class FKDFAppCOMServer
    {
        public static IResult CheckFirmOpened()
        {
            return FKDFAppServices.ConnectionString != null
                ? CResult.Ok()
                : CResult.Fail(new InvalidOperationException("Firma nie została otwarta."));
        }
    }

    /// <summary>Dostęp do aplikacji i firmy otwartej przez OpenFirm.</summary>
    public sealed class KDFAppCOMObjectScope : IDisposable
    {
        public KDFAppCOMObjectScope(TimeSpan timeout)
        {
            if (FKDFAppServices.ConnectionString == null) throw new InvalidOperationException("Firma nie została otwarta.");
            KDApp = new MxKdAplikacja { WybranaFirma = new MxKdFirma() };
        }

        public MxKdAplikacja KDApp { get; }
        public MxKdFirma KDFirm => KDApp.WybranaFirma;

        public void Dispose() { }
    }
}

namespace Symfonia.Common.StructTree.Struct
{
    using Forte.Kadry.KDFAppServices;
    using Symfonia.Common.Defs;

    public interface IDict
    {
        IIdentifier Id { get; }
    }

    public interface IElement
    {
        IIdentifier Id { get; set; }
        string Title { get; set; }
        string Shortcut { get; set; }
        bool Active { get; set; }
    }

    class Dict : IDict { public IIdentifier Id { get; set; } }

    class Element : IElement
    {
        internal int DictId;
        public IIdentifier Id { get; set; }
        public string Title { get; set; }
        public string Shortcut { get; set; }
        public bool Active { get; set; }
    }

    public static class FDicts
    {
        /// <summary>Słownik z KD.VV_SLOWNIKI o identyfikatorze <c>id.Id</c>.</summary>
        public static IResult GetDict(IIdentifier id, out IDict dict)
        {
            IDict d = null;
            var r = CResult.Run(() =>
            {
                if (Baza.Czytaj("SELECT id FROM KD.VV_SLOWNIKI WHERE id = @p0", id.Id).Count == 0)
                    throw new ArgumentException($"Nie ma słownika o id {id.Id}.");
                d = new Dict { Id = new CIdentifier(id.Id, id.Guid) };
            });
            dict = d;
            return r;
        }
    }

    public static class FElements
    {
        public static IResult NewElement(IIdentifier dictId, out IElement element)
        {
            element = new Element { DictId = dictId.Id, Id = new CIdentifier(Guid.NewGuid()), Active = true };
            return CResult.Ok();
        }

        /// <summary>Dopisuje element na końcu słownika (KD.VV_ELEMENTY_SLOWNIKA i SSCommon.STElements).</summary>
        public static IResult SaveElement(IElement element)
        {
            return CResult.Run(() =>
            {
                var e = (Element)element;
                if (string.IsNullOrEmpty(e.Title)) throw new ArgumentException("Element słownika musi mieć nazwę.");
                var guid = e.Id == null || e.Id.Guid == Guid.Empty ? Guid.NewGuid() : e.Id.Guid;
                int id = Math.Max(Baza.NoweId("KD.VV_ELEMENTY_SLOWNIKA", "id_elementu"), Baza.NoweId("SSCommon.STElements", "ElementId"));
                int kol = Convert.ToInt32(Baza.Czytaj("SELECT MAX(kolejnosc) FROM KD.VV_ELEMENTY_SLOWNIKA WHERE id_slownika = @p0", e.DictId)[0][0] ?? 0) + 1;
                Baza.Wykonaj("INSERT INTO SSCommon.STElements (ElementId, Guid, Title, Shortcut) VALUES (@p0, @p1, @p2, @p3)",
                    id, guid.ToString(), e.Title, e.Shortcut ?? e.Title);
                Baza.Wykonaj("INSERT INTO KD.VV_ELEMENTY_SLOWNIKA (id_elementu, id_slownika, wartosc, kolejnosc) VALUES (@p0, @p1, @p2, @p3)",
                    id, e.DictId, e.Title, kol);
                e.Id = new CIdentifier(id, guid);
            });
        }
    }
}

namespace Symfonia.Common.Dictionaries
{
    using System.Linq;
    using Forte.Kadry.KDFAppServices;

    /// <summary>Odczyt słowników firmy.</summary>
    internal static class Slowniki
    {
        /// <summary>Pozycje słownika w kolejności (id elementu, wartość).</summary>
        internal static List<(int Id, string Wartosc)> Pozycje(int idSlownika)
            => Baza.Czytaj("SELECT id_elementu, wartosc FROM KD.VV_ELEMENTY_SLOWNIKA WHERE id_slownika = @p0 ORDER BY kolejnosc, id_elementu", idSlownika)
                .Select(r => (Convert.ToInt32(r[0]), (string)r[1])).ToList();
    }
}
