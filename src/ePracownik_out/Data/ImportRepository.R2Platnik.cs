/*
 * Reads HR and payroll data from the payroll program through the R2PAPI handle calls and maps it
 * into the import models: event and absence definitions, event and absence instances, the
 * organizational tree, payroll component values, HR component definitions with their dictionaries,
 * and per-employee component values. Every reader except GetR2PHREvents follows the same path:
 * OpenConnections with user, password, config path and NIP, then queries walked with TableFirst,
 * TableEOF and TableNext, then QueryClose and CloseConnections for that user. GetDictionary,
 * R2PCzytajPole and the contract checks open no connection of their own, so they need a session
 * opened by their caller. Tree groups are keyed by BigIntegers packed by the two
 * composite-identifier helpers. Component reads depend on the two static table maps near the end.
 */
using ePracownik_out.Models;
using ePracownik_out.R2Platnik;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Text;
using System.Threading.Tasks;
using ePracownik_out.Logging;

namespace ePracownik_out.Data
{
    public partial class ImportRepository
    {
        /// <summary>
        /// Event definitions come first, then absence definitions, in the helper dictionaries'
        /// order. Nothing here touches the database.
        /// </summary>
        public async Task<List<HREventDefinition>> GetR2PHREvents()
        {
            // The method contains no await, so it runs synchronously and returns a task that is
            // already complete.
            List<HREventDefinition> eventsList = new List<HREventDefinition>();
            // Each event key becomes the Id as it stands, and its conflicts are looked up by that
            // same key. Name and Description both carry the component name.
            foreach (var hrComponent in R2HRComponentsHelper.HREventDefinitions)
            {
                eventsList.Add(new HREventDefinition
                {
                    Id = hrComponent.Key,
                    Name = hrComponent.Value.ComponentName,
                    Description = hrComponent.Value.ComponentName,
                    Shortcut = hrComponent.Value.ComponentShortcut,
                    Conflicts = R2HRComponentsHelper.GetHrEventDefinitionConflicts(hrComponent.Key)
                });
            }
            // Absences use their own conflicts lookup, GetHrAbsenceDefinitionConflicts, and are
            // not merged or deduplicated against the event entries added above.
            foreach (var absenceDefinition in R2HRComponentsHelper.HRAbsenceDefinitions)
            {
                eventsList.Add(new HREventDefinition
                {
                    Id = absenceDefinition.Key,
                    Name = absenceDefinition.Value.ComponentName,
                    Description = absenceDefinition.Value.ComponentName,
                    Shortcut = absenceDefinition.Value.ComponentShortcut,
                    Conflicts = R2HRComponentsHelper.GetHrAbsenceDefinitionConflicts(absenceDefinition.Key)
                });
            }
            return eventsList;
        }

        /// <summary>
        /// Returns null when the connection cannot be opened, and an empty list when the query
        /// returns no rows.
        /// </summary>
        private async Task<List<HREventInstance>> GetR2PHREventsInstances(R2PlatnikConnectionModelEventInstances connectionParams)
        {
            // OpenConnections returns a nullable bool, so comparing with != true treats both false
            // and null as a failed connection.
            if (R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) != true)
            {
                return null;
            }

            List<HREventInstance> eventsInstancesList = new List<HREventInstance>();
            // Rows are ordered by employee, then event type, then start date, and the list keeps
            // that order.
            string query = $@"SELECT KARTA.X_I As kartaId, HIST.X_IPracownik as idPracownika, KARTA.R_DNIA as rodzaj, KARTA.OD as poczatek, KARTA.DO as koniec, KARTA.IL_DNI as dni, KARTA.IL_GODZ as godziny,
                EKWIWALENT AS godzinowy, ODGODZ as godzinaOd, DOGODZ as godzinaDo
                FROM HISTORIA HIST
                JOIN KART_URL KARTA ON HIST.X_I = KARTA.X_I_HISTORII
                WHERE L = 0 AND STATUS = 0 AND KARTA.OD >= '{connectionParams.StartDate:yyyy-MM-dd}'
                ORDER BY HIST.X_IPracownik, KARTA.R_DNIA, KARTA.OD";
            // A query id of 0 or less means the query could not be opened. The loop is then
            // skipped, and an empty list is returned after the connections are closed.
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                // TableFirst moves to the first row, TableEOF ends the loop, and TableNext at the
                // bottom of the loop advances it. Without TableNext the loop would read the same
                // row forever.
                R2PAPI.TableFirst(queryId);
                while (!R2PAPI.TableEOF(queryId))
                {
                    // Start and end are cut to whole days first. Only hourly cards get a time of
                    // day added back.
                    DateTime dataPoczatkuKarty = R2PAPI.GetTableFieldAsDate(queryId, "poczatek").Date;
                    DateTime dataKoniecKarty = R2PAPI.GetTableFieldAsDate(queryId, "koniec").Date;

                    // Example: a card running from day D to day D, with godzinaOd at 08:00 and
                    // godzinaDo at 12:00, becomes D 08:00 to D 12:00. Whatever day part the hour
                    // fields carry is thrown away.
                    if (R2PAPI.GetTableFieldAsBoolean(queryId, "godzinowy"))
                    {
                        // For hourly cards only the time part of godzinaOd and godzinaDo is used.
                        // It is added to the card's own dates.
                        dataPoczatkuKarty += R2PAPI.GetTableFieldAsDate(queryId, "godzinaOd").TimeOfDay;
                        dataKoniecKarty += R2PAPI.GetTableFieldAsDate(queryId, "godzinaDo").TimeOfDay;
                    }

                    // EmployeeId comes from the HISTORIA row joined to the card. The raw type code
                    // and the card X_I go through the helper conversions instead of being stored
                    // directly.
                    eventsInstancesList.Add(new HREventInstance
                    {
                        EmployeeId = R2PAPI.GetTableFieldAsInteger(queryId, "idPracownika"),
                        EventDefinitionId = R2HRComponentsHelper.GetEventDefinitionId(R2PAPI.GetTableFieldAsInteger(queryId, "rodzaj")),
                        EventGuid = R2HRComponentsHelper.Int2Guid(R2PAPI.GetTableFieldAsInteger(queryId, "kartaId")),
                        StartDate = dataPoczatkuKarty,
                        FinishDate = dataKoniecKarty
                    });
                    R2PAPI.TableNext(queryId);
                }
                // The query is closed only on the path where it was opened, after the last row.
                R2PAPI.QueryClose(queryId);
            }
            // Connections are closed by user name alone, whether or not the query opened.
            R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);

            return eventsInstancesList;
        }
        /// <summary>
        /// Same shape as GetR2PHREventsInstances, but reads OKRESHIS. All absences are whole-day,
        /// so no hours are added.
        /// </summary>
        private async Task<List<HREventInstance>> GetR2PHRAbsenceInstances(R2PlatnikConnectionModelEventInstances connectionParams)
        {
            // A null returned here makes GetR2PHRAllEventInstances return null as well.
            if (R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) != true)
            {
                return null;
            }

            List<HREventInstance> eventsInstancesList = new List<HREventInstance>();
            // Unlike the card query, this one has no L or STATUS filter. Every OKRESHIS row whose
            // start falls on or after StartDate is read.
            string query = $@"SELECT NIEOBECNOSCI.X_I As kartaId, HIST.X_IPracownik as idPracownika, NIEOBECNOSCI.Rodzaj_nieobecnosci as rodzaj, NIEOBECNOSCI.OD as poczatek, NIEOBECNOSCI.DO as koniec
                FROM HISTORIA HIST
                JOIN OKRESHIS NIEOBECNOSCI ON HIST.X_I = NIEOBECNOSCI.X_IHistoria
                WHERE NIEOBECNOSCI.OD >= '{connectionParams.StartDate:yyyy-MM-dd}'
                ORDER BY HIST.X_IPracownik, NIEOBECNOSCI.Rodzaj_nieobecnosci, NIEOBECNOSCI.OD";
            // A failed open skips the loop, so the caller gets an empty list, not null.
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                while (!R2PAPI.TableEOF(queryId))
                {
                    // Both ends are truncated to midnight. A one-day absence therefore has equal
                    // StartDate and FinishDate.
                    DateTime dataPoczatkuKarty = R2PAPI.GetTableFieldAsDate(queryId, "poczatek").Date;
                    DateTime dataKoniecKarty = R2PAPI.GetTableFieldAsDate(queryId, "koniec").Date;

                    // The absence mapping, GetAbsenceDefinitionId, is used here instead of the
                    // event mapping used for cards.
                    eventsInstancesList.Add(new HREventInstance
                    {
                        EmployeeId = R2PAPI.GetTableFieldAsInteger(queryId, "idPracownika"),
                        EventDefinitionId = R2HRComponentsHelper.GetAbsenceDefinitionId(R2PAPI.GetTableFieldAsInteger(queryId, "rodzaj")),  //rodzaj zapisany już z przyrostem
                        EventGuid = R2HRComponentsHelper.Int2Guid(R2PAPI.GetTableFieldAsInteger(queryId, "kartaId")),
                        StartDate = dataPoczatkuKarty,
                        FinishDate = dataKoniecKarty
                    });
                    R2PAPI.TableNext(queryId);
                }
                R2PAPI.QueryClose(queryId);
            }
            R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);

            return eventsInstancesList;
        }
        /// <summary>
        /// Puts event cards first, then absences. Each helper opens and closes its own connection.
        /// Null when a helper could not connect.
        /// </summary>
        public async Task<List<HREventInstance>> GetR2PHRAllEventInstances(R2PlatnikConnectionModelEventInstances connectionParams)
        {
            // Each call is awaited before the next starts, so the two sessions for the same user
            // never overlap. Each helper ends by closing connections for that user.
            IEnumerable<HREventInstance> r2pEvents = await GetR2PHREventsInstances(connectionParams);
            List<HREventInstance> r2pAbsences = await GetR2PHRAbsenceInstances(connectionParams);
            // When the first read fails, the second one still runs before null is returned.
            if (r2pEvents == null || r2pAbsences == null)
                return null;
            // ToList gives the caller a new list, and the order inside each part is kept as each
            // query sorted it.
            return r2pEvents.Concat(r2pAbsences).ToList();
        }
        /// <summary>
        /// Builds one group per DRZEWO row and links each to its parent through the composite keys
        /// below. The connection opened here is left open on return.
        /// </summary>
        private List<GroupModel> GetR2POrganizationalStructure(R2PlatnikConnectionModel connectionParams)
        {
            if (R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) != true)
            {
                return null;
            }

            List<GroupModel> organizationalStructureList = new List<GroupModel>();
            // Maps DZIAL ids to department names. Every DRZEWO row is named by looking up its own
            // ID here.
            Dictionary<int, string> deptDirectory = new Dictionary<int, string>();
            // One buffer is reused for every row. Its text is copied out with ToString before the
            // next read.
            StringBuilder strBuilder = new StringBuilder(16384);
            //wyciągnięcie listy poszczególnych wartości
            string queryDpts = "SELECT X_I AS Id, Nazwa FROM DZIAL";
            // When the DZIAL query fails to open, the directory stays empty and every group below
            // is named "<Brak>".
            int queryDptsId = R2PAPI.OpenQuery(queryDpts, false);
            if (queryDptsId > 0)
            {
                R2PAPI.TableFirst(queryDptsId);
                while (!R2PAPI.TableEOF(queryDptsId))
                {
                    R2PAPI.GetTableFieldAsString(queryDptsId, "Nazwa", strBuilder);
                    // Department IDs must be unique, because Dictionary.Add throws on a duplicate
                    // key.
                    deptDirectory.Add(R2PAPI.GetTableFieldAsInteger(queryDptsId, "Id"), strBuilder.ToString());
                    R2PAPI.TableNext(queryDptsId);
                }
                R2PAPI.QueryClose(queryDptsId);
            }

            // ISNULL turns missing parent levels into 0, and the level selection below reads 0 as
            // not set.
            string query = " SELECT ISNULL(X_ID, 0) AS ID, ISNULL(X_IDOD, 0) AS ODDZIAL_ID, ISNULL(X_IDDZ, 0) AS DZIAL_ID, ISNULL(X_IDZE, 0) AS ZESPOL_ID\r\n                FROM [DRZEWO]";
            // When this query fails to open, the method returns an empty list. That differs from
            // the null returned when the login fails.
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                while (!R2PAPI.TableEOF(queryId))
                {
                    // A row's own ID fills the first empty level below its deepest filled one: a
                    // team row becomes a unit, a department row a team, a branch row a department,
                    // and a row with no parents becomes a branch.
                    int idDptOrg = R2PAPI.GetTableFieldAsInteger(queryId, "ID");
                    int idParBranOrNum = R2PAPI.GetTableFieldAsInteger(queryId, "ODDZIAL_ID");
                    int idParDptOrNum = R2PAPI.GetTableFieldAsInteger(queryId, "DZIAL_ID");
                    int idParTeamOrNum = R2PAPI.GetTableFieldAsInteger(queryId, "ZESPOL_ID");
                    // Stays 0 unless the row has a team parent, so only rows under a team get a
                    // unit part in their key.
                    int idUnit = 0;
                    // Holds the row's own ID once a level has been chosen. While it is 0, no level
                    // has been taken yet, and each later if is still allowed to run.
                    int calcIdParBranOrNum = 0;
                    // Example: ID 7 with ZESPOL 4 sets unit to 7, and the name is then looked up
                    // by 7.
                    if (idParTeamOrNum > 0)
                    {
                        // The row keeps its branch, department and team parents unchanged.
                        // Example: ID 7 under ODDZIAL 3, DZIAL 5, ZESPOL 4 gets the key levels (3,
                        // 5, 4, 7).
                        idUnit = idDptOrg;
                        calcIdParBranOrNum = idUnit;
                    }
                    // Example: ID 7, ODDZIAL 3, DZIAL 5, ZESPOL 0 becomes branch 3, department 5,
                    // team 7.
                    if (calcIdParBranOrNum == 0 && idParDptOrNum > 0)
                    {
                        // From here on idParTeamOrNum holds the row's own ID instead of its parent
                        // team, which was 0 on this path.
                        idParTeamOrNum = idDptOrg;
                        calcIdParBranOrNum = idParTeamOrNum;
                    }
                    // Example: ID 7, ODDZIAL 3, others 0 becomes branch 3, department 7, with
                    // parent key 3 << 96.
                    if (calcIdParBranOrNum == 0 && idParBranOrNum > 0)
                    {
                        // idParDptOrNum is overwritten with the row's own ID, and team and unit
                        // stay 0.
                        idParDptOrNum = idDptOrg;
                        calcIdParBranOrNum = idParDptOrNum;
                    }
                    // A row with all parents 0 becomes branch 7. Its parent key is zero, so the
                    // parent stays null and the group is a root.
                    if (calcIdParBranOrNum == 0)
                    {
                        // On this path idParBranOrNum was 0 and now takes the row's own ID, so the
                        // key holds only a branch level.
                        idParBranOrNum = idDptOrg;
                        calcIdParBranOrNum = idParBranOrNum;
                    }
                    // The parent key must be built from the same four values as the child key so
                    // the two match. It drops only the lowest level that is filled.
                    string parId = CreateParentCompositeIdentifier(idParBranOrNum, idParDptOrNum, idParTeamOrNum, idUnit).ToString();

                    // The name is looked up by the row's own ID in DZIAL. When no match is found
                    // the group still gets added, named "<Brak>".
                    if (deptDirectory.TryGetValue(calcIdParBranOrNum, out string deptName))
                    {
                        // Keys line up across rows. Team row 4 with ODDZIAL 3 and DZIAL 5 is keyed
                        // (3<<96)|(5<<64)|(4<<32), and unit 7 under it gets exactly that value as
                        // its parent. Both keys are decimal strings from BigInteger.ToString, so
                        // equal numbers give equal strings.
                        organizationalStructureList.Add(new GroupModel
                        {
                            foreignId = calcIdParBranOrNum,
                            importName = deptName,
                            foreignIdComposite = CreateCompositeIdentifier(idParBranOrNum, idParDptOrNum, idParTeamOrNum, idUnit).ToString(),
                            parentForeignIdComposite = parId == "0" ? null : parId,
                            users = new List<UserToGroupModel>()
                        });
                    }
                    else
                    {
                        // Everything except the name matches the branch above, so a group without
                        // a department name still keeps its place in the tree.
                        organizationalStructureList.Add(new GroupModel
                        {
                            foreignId = calcIdParBranOrNum,
                            importName = "<Brak>",
                            foreignIdComposite = CreateCompositeIdentifier(idParBranOrNum, idParDptOrNum, idParTeamOrNum, idUnit).ToString(),
                            parentForeignIdComposite = parId == "0" ? null : parId,
                            users = new List<UserToGroupModel>()
                        });
                    }

                    R2PAPI.TableNext(queryId);
                }
                R2PAPI.QueryClose(queryId);
            }

            return organizationalStructureList;
        }
        /// <summary>
        /// Returns one entry per payroll component value for lists whose period falls inside the
        /// requested range, with OK. A failed login gives null with Unauthorized. Any exception is
        /// logged and rethrown to the caller.
        /// </summary>
        public async Task<(List<PayrollValueModel> PayrollValues, HttpStatusCode StatusCode)> GetR2PPayrollValues(R2PlatnikConnectionModelPayrollValues connectionParams)
        {
            // A failed login is reported as Unauthorized with no list.
            if (R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) != true)
            {
                return (null, HttpStatusCode.Unauthorized);
            }

            try
            {

                StringBuilder strBuilder = new StringBuilder(16384);
                // The end date is moved one day on because the filter is LISTA.Do < finishDate.
                // This keeps lists that end on the requested finish day. Example: FinishDate 31st
                // gives Do < 1st of the next month.
                DateTime finishDate = connectionParams.FinishDate.AddDays(1);
                //wyciągnięcie listy poszczególnych wartości
                List<PayrollValueModel> payrollValuesList = new List<PayrollValueModel>();
                // Maps list-definition IDs to names for PeriodName. A duplicate X_I would make
                // Dictionary.Add throw.
                Dictionary<int, string> deflistPeriodDirectory = new Dictionary<int, string>();
                string query = @"SELECT X_I, Nazwa FROM [DEFLIST]";
                // Here OpenQuery gets true, the same flag GetDictionary forwards as bin. The union
                // query below passes false.
                int queryId = R2PAPI.OpenQuery(query, true);
                if (queryId > 0)
                {
                    R2PAPI.TableFirst(queryId);
                    while (!R2PAPI.TableEOF(queryId))
                    {
                        R2PAPI.GetTableFieldAsString(queryId, "Nazwa", strBuilder);
                        deflistPeriodDirectory.Add(R2PAPI.GetTableFieldAsInteger(queryId, "X_I"), strBuilder.ToString());
                        R2PAPI.TableNext(queryId);
                    }
                    R2PAPI.QueryClose(queryId);
                }
                //wyciągnięcie listy skłądników pracownika
                string queryUnion = $@"SET DATEFORMAT ymd;SELECT NPOZLIST.X_IPracownik as idPracownika, (POZLSKL.X_I_SKL + {R2HRComponentsHelper.SkladnikIdIncrementation}) as idSkladnika, POZLSKL.WW as wartosc,
                    Lista.Od as okresBazowy, LISTA.Data_wyplaty_PIT as okresPit, LISTA.Data_wyplaty_ZUS okresZus, LISTA.X_IDefList as idDefinicjiListy
                    FROM[R2P_platnik10_dane_1].[dbo].[POZLSKL]  JOIN NPOZLIST ON POZLSKL.X_I_POZL = NPOZLIST.X_I
                    JOIN[R2P_platnik10_dane_1].[dbo].[LISTA] ON LISTA.X_I = X_ILista
                    WHERE LISTA.Od >= '{connectionParams.StartDate:yyyy-MM-dd}' AND LISTA.Do < '{finishDate:yyyy-MM-dd}'
                    UNION ALL
                    SELECT NPOZLIST.X_IPracownik as idPracownika, (POZLSYS.X_I_SYS + {R2HRComponentsHelper.PolesysIdIncrementation}) as idSkladnika, POZLSYS.WW as wartosc,
                    Lista.Od as okresBazowy, LISTA.Data_wyplaty_PIT as okresPit, LISTA.Data_wyplaty_ZUS okresZus, LISTA.X_IDefList as idDefinicjiListy
                    FROM[R2P_platnik10_dane_1].[dbo].[POZLSYS]  JOIN NPOZLIST ON POZLSYS.X_I_POZL = NPOZLIST.X_I
                    JOIN[R2P_platnik10_dane_1].[dbo].[LISTA] ON LISTA.X_I = X_ILista
                    WHERE LISTA.Od >= '{connectionParams.StartDate:yyyy-MM-dd}' AND LISTA.Do < '{finishDate:yyyy-MM-dd}'";

                // The union reads two component tables, POZLSKL and POZLSYS, and links each value
                // to its employee through NPOZLIST and to its list through LISTA. Each half adds
                // its own helper constant to the component ID. UNION ALL keeps every row,
                // identical ones included, and there is no ORDER BY, so row order is not fixed.
                // Example window: StartDate S and FinishDate F keep a list running from S to F,
                // but drop one that starts before S or ends after F.
                queryId = R2PAPI.OpenQuery(queryUnion, false);

                if (queryId > 0)
                {
                    R2PAPI.TableFirst(queryId);
                    while (!R2PAPI.TableEOF(queryId))
                    {
                        // When the list definition is not found, PeriodName stays empty instead of
                        // failing.
                        string periodName = "";
                        if (deflistPeriodDirectory.TryGetValue(R2PAPI.GetTableFieldAsInteger(queryId, "idDefinicjiListy"), out string value))
                        {
                            periodName = value;
                        }

                        // The three dates are the list start, the PIT payout date and the ZUS
                        // payout date, each stored without truncation. The value is read as a
                        // float.
                        payrollValuesList.Add(new PayrollValueModel
                        {
                            EmployeeId = R2PAPI.GetTableFieldAsInteger(queryId, "idPracownika"),
                            BasePeriodDate = R2PAPI.GetTableFieldAsDate(queryId, "okresBazowy"),
                            TaxPeriodDate = R2PAPI.GetTableFieldAsDate(queryId, "okresPit"),
                            zusPeriodDate = R2PAPI.GetTableFieldAsDate(queryId, "okresZus"),
                            PayrollComponentId = R2PAPI.GetTableFieldAsInteger(queryId, "idSkladnika"),
                            PayrollComponentValue = R2PAPI.GetTableFieldAsFloat(queryId, "wartosc"),
                            PeriodName = periodName
                        });
                        R2PAPI.TableNext(queryId);
                    }
                    R2PAPI.QueryClose(queryId);
                }
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                return (payrollValuesList, HttpStatusCode.OK);

            }
            catch (Exception ex)
            {
                // The error is logged in two entries, a fixed tag and then the exception. The bare
                // throw rethrows the exception with its original stack trace.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PPayrollValues");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                throw;
            }

        }
        //sprawdzenie czy dana osoba ma aktywną umowę
        private bool CzyIstniejeUmowaOPrace(int idPracownika, DateTime data)
        {
            bool result = false;
            // SET DATEFORMAT ymd makes the yyyy-MM-dd literal parse the same way whatever the
            // server's language. Both ends of the range are inclusive, and a null end date means
            // the contract is still running.
            string query = $@"SET DATEFORMAT ymd;
                SELECT CASE 
                    WHEN EXISTS (
                        SELECT 1 FROM [UMPRACA]
                        WHERE X_IPracownik = {idPracownika} AND '{data:yyyy-MM-dd}' >= OkresOd 
                          AND (OkresDo IS NULL OR '{data:yyyy-MM-dd}' <= OkresDo)
                    ) THEN 1
                    ELSE 0
                END AS CzyIstnieje;";
            // CASE WHEN EXISTS returns exactly one row holding 0 or 1. Example: with OkresOd on
            // day A and OkresDo null, any date from A onward gives 1, and a date before A gives 0.
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                if (!R2PAPI.TableEOF(queryId))
                {
                    // Returns false when the query cannot be opened or returns no row.
                    result = R2PAPI.GetTableFieldAsInteger(queryId, "CzyIstnieje") == 1;
                }
            }
            R2PAPI.QueryClose(queryId);
            return result;
        }
        /// <summary>
        /// Runs the same kind of check against UMZLEC. The inclusive range is
        /// Data_rozpoczecia_pracy to Data_zakonczenia_pracy, and a null end leaves it open.
        /// </summary>
        private bool CzyIstniejeUmowaZlecenie(int idPracownika, DateTime data)
        {
            bool result = false;
            string query = $@"SET DATEFORMAT ymd;
                SELECT CASE 
                    WHEN EXISTS (
                        SELECT 1 FROM [UMZLEC]
                        WHERE X_IPracownik = {idPracownika} AND '{data:yyyy-MM-dd}' >= Data_rozpoczecia_pracy 
                          AND (Data_zakonczenia_pracy IS NULL OR '{data:yyyy-MM-dd}' <= Data_zakonczenia_pracy)
                    ) THEN 1
                    ELSE 0
                END AS CzyIstnieje;";
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                if (!R2PAPI.TableEOF(queryId))
                {
                    result = R2PAPI.GetTableFieldAsInteger(queryId, "CzyIstnieje") == 1;
                }
            }
            R2PAPI.QueryClose(queryId);
            return result;
        }
        /// <summary>
        /// Runs the same range check against UMDZIELO, using the same start and end columns as
        /// UMZLEC.
        /// </summary>
        private bool CzyIstniejeUmowaODzielo(int idPracownika, DateTime data)
        {
            bool result = false;
            string query = $@"SET DATEFORMAT ymd;
                SELECT CASE 
                    WHEN EXISTS (
                        SELECT 1 FROM [UMDZIELO]
                        WHERE X_IPracownik = {idPracownika} AND '{data:yyyy-MM-dd}' >= Data_rozpoczecia_pracy 
                          AND (Data_zakonczenia_pracy IS NULL OR '{data:yyyy-MM-dd}' <= Data_zakonczenia_pracy)
                    ) THEN 1
                    ELSE 0
                END AS CzyIstnieje;";
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                if (!R2PAPI.TableEOF(queryId))
                {
                    result = R2PAPI.GetTableFieldAsInteger(queryId, "CzyIstnieje") == 1;
                }
            }
            R2PAPI.QueryClose(queryId);
            return result;
        }
        /// <summary>
        /// Runs the same range check against UMWSPOLPRACY. It returns false when the query cannot
        /// be opened.
        /// </summary>
        private bool CzyIstniejeUmowaWspolpracy(int idPracownika, DateTime data)
        {
            bool result = false;
            string query = $@"SET DATEFORMAT ymd;
                SELECT CASE 
                    WHEN EXISTS (
                        SELECT 1 FROM [UMWSPOLPRACY]
                        WHERE X_IPracownik = {idPracownika} AND '{data:yyyy-MM-dd}' >= Data_rozpoczecia_pracy 
                          AND (Data_zakonczenia_pracy IS NULL OR '{data:yyyy-MM-dd}' <= Data_zakonczenia_pracy)
                    ) THEN 1
                    ELSE 0
                END AS CzyIstnieje;";
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                if (!R2PAPI.TableEOF(queryId))
                {
                    result = R2PAPI.GetTableFieldAsInteger(queryId, "CzyIstnieje") == 1;
                }
            }
            R2PAPI.QueryClose(queryId);
            return result;
        }
        /// <summary>
        /// Runs the same range check against UMORG, with both ends inclusive.
        /// </summary>
        private bool CzyIstniejeUmowaOrganowStanowiacych(int idPracownika, DateTime data)
        {
            bool result = false;
            string query = $@"SET DATEFORMAT ymd;
                SELECT CASE 
                    WHEN EXISTS (
                        SELECT 1 FROM [UMORG]
                        WHERE X_IPracownik = {idPracownika} AND '{data:yyyy-MM-dd}' >= Data_rozpoczecia_pracy 
                          AND (Data_zakonczenia_pracy IS NULL OR '{data:yyyy-MM-dd}' <= Data_zakonczenia_pracy)
                    ) THEN 1
                    ELSE 0
                END AS CzyIstnieje;";
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                if (!R2PAPI.TableEOF(queryId))
                {
                    result = R2PAPI.GetTableFieldAsInteger(queryId, "CzyIstnieje") == 1;
                }
            }
            R2PAPI.QueryClose(queryId);
            return result;
        }
        /// <summary>
        /// Runs the same range check against Stypend.
        /// </summary>
        private bool CzyIstniejeUmowaStypendium(int idPracownika, DateTime data)
        {
            bool result = false;
            string query = $@"SET DATEFORMAT ymd;
                SELECT CASE 
                    WHEN EXISTS (
                        SELECT 1 FROM [Stypend]
                        WHERE X_IPracownik = {idPracownika} AND '{data:yyyy-MM-dd}' >= Data_rozpoczecia_pracy 
                          AND (Data_zakonczenia_pracy IS NULL OR '{data:yyyy-MM-dd}' <= Data_zakonczenia_pracy)
                    ) THEN 1
                    ELSE 0
                END AS CzyIstnieje;";
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                if (!R2PAPI.TableEOF(queryId))
                {
                    result = R2PAPI.GetTableFieldAsInteger(queryId, "CzyIstnieje") == 1;
                }
            }
            R2PAPI.QueryClose(queryId);
            return result;
        }
        /// <summary>
        /// Runs the same range check against PRAKTABS. It is the last check called by
        /// CzyIstniejeAktywnaUmowa.
        /// </summary>
        private bool CzyIstniejeUmowaOPraktykeAbsolwencka(int idPracownika, DateTime data)
        {
            bool result = false;
            string query = $@"SET DATEFORMAT ymd;
                SELECT CASE 
                    WHEN EXISTS (
                        SELECT 1 FROM [PRAKTABS]
                        WHERE X_IPracownik = {idPracownika} AND '{data:yyyy-MM-dd}' >= Data_rozpoczecia_pracy 
                          AND (Data_zakonczenia_pracy IS NULL OR '{data:yyyy-MM-dd}' <= Data_zakonczenia_pracy)
                    ) THEN 1
                    ELSE 0
                END AS CzyIstnieje;";
            int queryId = R2PAPI.OpenQuery(query, false);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                if (!R2PAPI.TableEOF(queryId))
                {
                    result = R2PAPI.GetTableFieldAsInteger(queryId, "CzyIstnieje") == 1;
                }
            }
            R2PAPI.QueryClose(queryId);
            return result;
        }
        /// <summary>
        /// Checks each contract table in turn and stops at the first one that matches. This way
        /// later tables are queried only when the earlier ones found nothing.
        /// </summary>
        private bool CzyIstniejeAktywnaUmowa(int idPracownika, DateTime data)
        {
            // Sprawdzenie dla każdej umowy

            if (CzyIstniejeUmowaOPrace(idPracownika, data)) return true;

            // The order of the checks changes only how many queries run, not the result, because
            // any match returns true. The method opens no connection itself, so its caller must
            // have one open.
            if (CzyIstniejeUmowaZlecenie(idPracownika, data)) return true;

            if (CzyIstniejeUmowaODzielo(idPracownika, data)) return true;

            if (CzyIstniejeUmowaWspolpracy(idPracownika, data)) return true;

            if (CzyIstniejeUmowaOrganowStanowiacych(idPracownika, data)) return true;

            if (CzyIstniejeUmowaStypendium(idPracownika, data)) return true;

            if (CzyIstniejeUmowaOPraktykeAbsolwencka(idPracownika, data)) return true;

            // Jeśli żaden z powyższych warunków nie jest spełniony, zwróć false
            return false;
        }
        //koniec sprawdzenia 

        /// <summary>
        /// Składniki kadrowe programu płacowego (R2HRComponentsHelper.HRComponents) ze słownikami.
        /// Nieudane logowanie: Unauthorized, brak firmy o podanym NIP: NotFound.
        /// </summary>
        public (HRComponent, HttpStatusCode) GetR2HRComponents(R2PlatnikConnectionModel connectionParams)
        {
            // The finally block closes connections on every exit, including the early failure
            // return and any exception.
            try
            {
                bool? status = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip);
                if (status != true)
                {
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2HRComponents [OpenConnections]");
                    // null maps to Unauthorized and false maps to NotFound.
                    return (null, status == null ? HttpStatusCode.Unauthorized : HttpStatusCode.NotFound);
                }
                // The synchronization time is local time, taken before any dictionary query runs.
                HRComponent result = new HRComponent { LastSynchronizationTime = DateTime.Now };
                foreach (var element in R2HRComponentsHelper.HRComponents)
                {
                    // Positions 2 and 5 of the tuple are not used here. Position 2 is the field
                    // name that GetR2PHRComponentsValues reads through R2PCzytajPole.
                    var (nazwa, _, typ, typParametru, _) = element.Value;
                    // Element zgrupowany wymienia swoje atrybuty, pozostałe mają pustą listę.
                    var grupa = R2HRComponentsHelper.ElementyZgrupowane.FirstOrDefault(e => e.Item1 == nazwa);
                    var slownik = R2HRComponentsHelper.GetDictionaryDefinition(nazwa);
                    // Słownik bez pozycji podanych wprost czytany jest jego zapytaniem (Bin: baza programu).
                    var pozycje = string.IsNullOrEmpty(slownik.Query) ? slownik.Elements : GetDictionary(slownik.Query, slownik.Bin);
                    // Lp numbers dictionary entries from 1 in enumeration order, and ElementName
                    // and ElementShortcut both get the entry text. Example: entries {5: "A", 9:
                    // "B"} become Lp 1 with IdERP 5 and Lp 2 with IdERP 9.
                    result.Values.Add(new HRComponentModel
                    {
                        Id = element.Key,
                        Name = nazwa,
                        Description = nazwa,
                        PrintDescription = nazwa,
                        ComponentType = (int)typParametru,
                        Elements = grupa.Item2 ?? new List<int>(),
                        DictionaryId = slownik.Id,
                        DictionaryName = slownik.Name ?? "",
                        DictionaryElements = pozycje.Select((p, i) => new HRDictionaryElementsModel { IdERP = p.Key, Lp = i + 1, ElementName = p.Value, ElementShortcut = p.Value }).ToList(),
                        Type = (int)typ
                    });
                }
                return (result, HttpStatusCode.OK);
            }
            finally
            {
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
            }
        }

        /// <summary>
        /// Wartości składników kadrowych pracowników (jedna pozycja na pracownika), czytane z tych
        /// tabel i pól, do których zapisuje je R2PUpdateDataRepository.SaveHRDataCollection. Puste
        /// pola są pomijane. Null, gdy nie udało się połączyć z firmą.
        /// </summary>
        public List<HRComponentValues> GetR2PHRComponentsValues(R2PlatnikConnectionModel connectionParams)
        {
            try
            {
                if (R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip) != true)
                {
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PHRComponentsValues [OpenConnections]");
                    return null;
                }
                // Taken once, so every employee's record carries the same synchronization time.
                DateTime teraz = DateTime.Now;
                // pustaData is the program's maximum date. Non-contract values take it as their
                // start date, and a contract end equal to it is replaced by the KIP maximum.
                DateTime pustaData = R2PAPICommon.GetMaxR2DateValue();
                StringBuilder buf = new StringBuilder(16384);
                // A handle of 0 means the table failed to open. The API's last error text is then
                // read into buf and logged, and null is returned.
                int pracownicyH = R2PAPI.OpenTableEx("PRACOWNICY", false, "");
                if (pracownicyH == 0)
                {
                    R2PAPI.GetLastError(buf);
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PHRComponentsValues [R2PAPI.OpenTable(PRACOWNICY)]");
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                    return null;
                }
                // Płaca zasadnicza wskazuje slot X_ISklNN kwoty wynagrodzenia, jak przy zapisie.
                int idPlacy = 0;
                // When no SKLADNIK row has that name, idPlacy stays 0.
                int queryId = R2PAPI.OpenQuery("SELECT [X_I] as id FROM SKLADNIK WHERE Nazwa = 'płaca zasadnicza'", true);
                if (queryId > 0)
                {
                    R2PAPI.TableFirst(queryId);
                    if (!R2PAPI.TableEOF(queryId))
                        idPlacy = R2PAPI.GetTableFieldAsInteger(queryId, "id");
                }
                R2PAPI.QueryClose(queryId);

                // Tabele szczegółowe otwierane raz; idą za bieżącym pracownikiem.
                var tabele = new Dictionary<string, int> { { "PRACOWNICY", pracownicyH } };
                // Opens a table by name on first use and caches the handle, so each table is
                // opened once per call. A failed open caches 0, and that table is not retried for
                // later employees. PRACOWNICY is seeded with the main handle so it is never opened
                // a second time.
                Func<string, int> tabela = n => tabele.TryGetValue(n, out int h) ? h : (tabele[n] = R2PAPI.OpenTable(n, false));
                List<HRComponentValues> result = new List<HRComponentValues>();
                R2PAPI.TableFirst(pracownicyH);
                while (!R2PAPI.TableEOF(pracownicyH))
                {
                    int idPracownika = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_I");
                    var wartosci = new List<HRComponent2EmployeeModel>();
                    // Only components that have an entry in R2PTabeleElementow are read. The rest
                    // are skipped for every employee.
                    foreach (var element in R2HRComponentsHelper.HRComponents.Where(e => R2PTabeleElementow.ContainsKey(e.Value.Item1)))
                    {
                        // Pierwszy rekord tabeli szczegółowej, jak przy zapisie (TableEdit po otwarciu).
                        int h = tabela(R2PTabeleElementow[element.Value.Item1]);
                        // The PRACOWNICY handle is not rewound, because TableFirst on it would
                        // reset the outer employee loop to the first employee.
                        if (h != pracownicyH && h != 0)
                            R2PAPI.TableFirst(h);
                        // A handle of 0 or an empty detail table gives no value for this
                        // component.
                        if (h == 0 || R2PAPI.TableEOF(h))
                            continue;
                        string wartosc = R2PCzytajPole(h, element.Value.Item2, element.Value.Item4, buf);
                        if (wartosc != "")
                            wartosci.Add(new HRComponent2EmployeeModel { EmployeeId = idPracownika, HRComponentId = element.Key, Value = wartosc, DataIndex = "0", ValueIndex = "0", Startdate = pustaData, FinishDate = R2PAPICommon.GetMaxKIPDateValue() });
                    }
                    // Only groups that have an entry in R2PTabeleGrup are read. A group missing
                    // from it produces no values.
                    foreach (var grupa in R2HRComponentsHelper.ElementyZgrupowane.Where(g => R2PTabeleGrup.ContainsKey(g.Item1)))
                    {
                        // The address groups share the ADRESY table and differ only by prefix.
                        // Example: attribute field X under "Adres zamieszkania" is read from field
                        // ZX.
                        var (nazwaTabeli, prefiks) = R2PTabeleGrup[grupa.Item1];
                        int h = tabela(nazwaTabeli);
                        if (h == 0)
                            continue;
                        // Every group in R2PTabeleGrup needs a matching HRComponents entry,
                        // because First throws when nothing matches. The group's key becomes
                        // HRMainComponentId.
                        int idGrupy = R2HRComponentsHelper.HRComponents.First(x => x.Value.Item1 == grupa.Item1).Key;
                        // Tylko umowy mają okres (OkresOd, OkresDo); pusta data końca to KIP-owe "bez końca".
                        bool umowa = grupa.Item3 == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaOPrace || grupa.Item3 == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaZlecenia || grupa.Item3 == R2HRComponentsHelper.RodzajElementuZgrupowanego.UmowaODzielo;
                        // wiersz counts the detail rows from 0 and is sent as DataIndex, so
                        // several rows of one group are told apart by their position.
                        int wiersz = 0;
                        // The table is rewound for each group and advanced after each row. Two
                        // groups that share ADRESY therefore each walk it from the start.
                        for (R2PAPI.TableFirst(h); !R2PAPI.TableEOF(h); R2PAPI.TableNext(h), wiersz++)
                        {
                            DateTime od = umowa ? R2PAPI.GetTableFieldAsDate(h, "OkresOd") : pustaData;
                            DateTime koniec = umowa ? R2PAPI.GetTableFieldAsDate(h, "OkresDo") : pustaData;
                            foreach (int idAtrybutu in grupa.Item2)
                            {
                                // Attribute ids missing from HRComponents are skipped without
                                // error.
                                if (!R2HRComponentsHelper.HRComponents.TryGetValue(idAtrybutu, out var atrybut))
                                    continue;
                                string pole = prefiks + atrybut.Item2;
                                // A "?" in the field name marks the salary-amount slot. The first
                                // of X_ISkl01 to X_ISkl20 that holds idPlacy supplies the
                                // two-digit number, so F? becomes F03 when X_ISkl03 matches. Range
                                // starts at 1, so FirstOrDefault returning 0 means no slot
                                // matched.
                                if (pole.Contains("?"))
                                {
                                    int slot = Enumerable.Range(1, 20).FirstOrDefault(i => R2PAPI.GetTableFieldAsInteger(h, $"X_ISkl{i:00}") == idPlacy);
                                    if (slot == 0)
                                        continue;
                                    pole = pole.Replace("?", slot.ToString("00"));
                                }
                                string wartosc = R2PCzytajPole(h, pole, atrybut.Item4, buf);
                                if (wartosc != "")
                                    wartosci.Add(new HRComponent2EmployeeModel { EmployeeId = idPracownika, HRMainComponentId = idGrupy, HRComponentId = idAtrybutu, Value = wartosc, DataIndex = wiersz.ToString(), ValueIndex = "0", Startdate = od, FinishDate = koniec == pustaData ? R2PAPICommon.GetMaxKIPDateValue() : koniec });
                            }
                        }
                    }
                    // Every employee gets an entry, even with no values, in the order the
                    // PRACOWNICY table is walked.
                    result.Add(new HRComponentValues { LastSynchronizationTime = teraz, Values = wartosci });
                    R2PAPI.TableNext(pracownicyH);
                }
                return result;
            }
            finally
            {
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
            }
        }

        /// <summary>
        /// Tabele elementów pojedynczych, jak przy zapisie (OpenTableForElementKadrowy).
        /// </summary>
        private static readonly Dictionary<string, string> R2PTabeleElementow = new Dictionary<string, string>
        {
            { "telefon służbowy", "AKTUALNE ZATRUDNIENIE" }, { "e-mail pracownika", "AKTUALNE ZATRUDNIENIE" },
            { "PESEL", "DANE PERSONALNE" }, { "NIP", "DANE PERSONALNE" }, { "drugie imię", "DANE PERSONALNE" },
            { "nazwisko rodowe", "DANE PERSONALNE" }, { "płeć", "DANE PERSONALNE" },
            { "imię", "PRACOWNICY" }, { "nazwisko", "PRACOWNICY" }, { "numer ewidencyjny pracownika", "PRACOWNICY" },
            { "numer karty RCP", "PRACOWNICY" }, { "urząd skarbowy", "URZĘDY SKARBOWE PRACOWNIKÓW" }
        };

        /// <summary>
        /// Tabele i przedrostki pól elementów zgrupowanych, jak przy zapisie (OpenTableForElementZgrupowany,
        /// GetApiPrefix). Bilanse nie mają tabeli.
        /// </summary>
        private static readonly Dictionary<string, (string, string)> R2PTabeleGrup = new Dictionary<string, (string, string)>
        {
            { "Adres zameldowania", ("ADRESY", "M") }, { "Adres zamieszkania", ("ADRESY", "Z") },
            { "Adres do korespondencji", ("ADRESY", "K") }, { "Adres PIT", ("ADRESY", "P") },
            { "Konto bankowe", ("RACHUNKI BANKOWE PRACOWNIKÓW", "") }, { "Urodzony", ("DANE PERSONALNE", "") },
            { "Umowa o pracę", ("UMOWY O PRACĘ", "") }, { "Umowa zlecenia", ("UMOWY ZLECENIA", "") },
            { "Umowa o dzieło", ("UMOWY o DZIEŁO", "") }
        };

        /// <summary>
        /// Pole bieżącego rekordu jako tekst, odwrotnie do konwersji przy zapisie (liczba, data
        /// yyyy-MM-dd, pozycja słownika); puste pole daje "".
        /// </summary>
        private static string R2PCzytajPole(int h, string pole, mxKD.MxKdTypParametruElementu typ, StringBuilder buf)
        {
            // The text read is used first to test for an empty field. The typed getters below then
            // read the same field again.
            R2PAPI.GetTableFieldAsString(h, pole, buf);
            if (buf.Length == 0)
                return "";
            switch (typ)
            {
                case mxKD.MxKdTypParametruElementu.MxKdParametrElementuPusty:
                    // This parameter type is treated as a number. Convert.ToString formats the
                    // float with the current culture, so the decimal separator follows the
                    // machine's settings.
                    return Convert.ToString(R2PAPI.GetTableFieldAsFloat(h, pole));
                case mxKD.MxKdTypParametruElementu.MxKdParametrElementuData:
                    // The date is formatted as yyyy-MM-dd, and any time part is dropped.
                    return R2PAPI.GetTableFieldAsDate(h, pole).ToString("yyyy-MM-dd");
                case mxKD.MxKdTypParametruElementu.MxKdParametrElementuSlownik:
                    // A dictionary field is returned as the integer id of its entry, written as
                    // text.
                    return R2PAPI.GetTableFieldAsInteger(h, pole).ToString();
                default:
                    // Any other type returns the raw text the API gave for the field.
                    return buf.ToString();
            }
        }

        /// <summary>
        /// Runs a query that must return Id and Nazwa columns and maps each Id to its name. bin is
        /// passed straight to OpenQuery. A failed open gives an empty dictionary, and a repeated Id
        /// makes Add throw.
        /// </summary>
        private Dictionary<int, string> GetDictionary(string query, bool bin)
        {
            Dictionary<int, string> collection = new Dictionary<int, string>();
            int queryId = R2PAPI.OpenQuery(query, bin);
            StringBuilder strBuilder = new StringBuilder(16384);
            if (queryId > 0)
            {
                R2PAPI.TableFirst(queryId);
                while (!R2PAPI.TableEOF(queryId))
                {
                    R2PAPI.GetTableFieldAsString(queryId, "Nazwa", strBuilder);
                    collection.Add(R2PAPI.GetTableFieldAsInteger(queryId, "Id"), strBuilder.ToString());
                    R2PAPI.TableNext(queryId);
                }
                R2PAPI.QueryClose(queryId);
            }
            return collection;
        }

        /// <summary>
        /// Packs four 32-bit levels into one number: branch in bits 96 and up, department 64-95,
        /// team 32-63, unit 0-31. Example: branch 3, department 5 gives (3 &lt;&lt; 96) | (5
        /// &lt;&lt; 64). Two groups match only when all four levels are equal.
        /// </summary>
        private static BigInteger CreateCompositeIdentifier(int branch, int department, int team, int unit)
        {
            return ((BigInteger)branch << 96) | ((BigInteger)department << 64) | ((BigInteger)team << 32) | unit;
        }

        /// <summary>
        /// Gives the key of the level directly above: it clears the lowest level that is above 0.
        /// It returns zero for a branch with nothing below it, and the caller turns that into a
        /// null parent.
        /// </summary>
        private static BigInteger CreateParentCompositeIdentifier(int branch, int department, int team, int unit)
        {
            // Levels are checked from the deepest up, so the lowest filled level is the one
            // cleared. Example: (3, 5, 0, 0) fails the unit and team checks and returns 3<<96.
            if (unit > 0)
                return ((BigInteger)branch << 96) | ((BigInteger)department << 64) | ((BigInteger)team << 32);
            else if (team > 0)
                return ((BigInteger)branch << 96) | ((BigInteger)department << 64);
            else if (department > 0)
                return (BigInteger)branch << 96;
            else
                return BigInteger.Zero;
        }
    }
}
