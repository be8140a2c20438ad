// Stand-in for the HR system's SDK: results, firm opening and dictionaries
// (only compiles for now; behaviour comes in issue 4).
using System;
using System.Collections.Generic;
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

        public static IResult OpenFirm(string server, string database, string user, string password, bool integrated)
        {
            throw new NotImplementedException();
        }

        public static IResult CloseFirm()
        {
            ConnectionString = null;
            return CResult.Ok();
        }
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
            throw new NotImplementedException();
        }

        public MxKdAplikacja KDApp { get; }
        public MxKdFirma KDFirm => KDApp.WybranaFirma;

        public void Dispose() { }
    }
}

namespace Symfonia.Common.StructTree.Struct
{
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

    public static class FDicts
    {
        public static IResult GetDict(IIdentifier id, out IDict dict)
        {
            throw new NotImplementedException();
        }
    }

    public static class FElements
    {
        public static IResult NewElement(IIdentifier dictId, out IElement element)
        {
            throw new NotImplementedException();
        }

        public static IResult SaveElement(IElement element)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Symfonia.Common.Dictionaries
{
    /// <summary>Odczyt słowników firmy.</summary>
    internal static class Slowniki
    {
    }
}
