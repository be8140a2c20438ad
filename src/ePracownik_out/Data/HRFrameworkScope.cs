/*
 * Opens one HR firm session through a lazily created shared instance and moves HR data between
 * that firm and the callers' model objects. Construction enters the application instance and then
 * opens the firm database. Each public method that opens a KDFAppCOMObjectScope first checks that
 * the firm is open and does all its COM work inside that five-minute scope. Read paths filter
 * elements and employees through COM condition strings, use direct SQL on the same database for
 * change lists, dictionaries and ids, and turn dated values into model lists. Most write paths
 * report per-item results through Status, and often Error, on the objects passed in.
 * CloseFirmLogOffUser closes the firm and clears the shared instance, so the next GetInstance
 * opens it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using mxKD;
using mxKD.xmlFormat;
using Symfonia.Common.Application;
using Symfonia.Common.Defs;
using ePracownik_out.Models;
using ePracownik_out.R2Platnik;
using Forte.Kadry.KDFAppCOMServer;
using System.Data.SqlClient;
using Forte.Kadry.KDFAppServices;
using System.Net.Http;
using System.Data;
using ePracownik_out.Logging;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Xml;
using System.Net.Http.Headers;
using Symfonia.Common.StructTree.Struct;
using Newtonsoft.Json;

namespace ePracownik_out.Data
{
    /// <summary>
    /// Besides the two statics below, the class holds no fields. Every operation reaches the firm
    /// through the static FKDFAppServices and FKDFAppCOMServer calls, or through a
    /// KDFAppCOMObjectScope it creates itself, so a method never depends on state left by an
    /// earlier call on the same object.
    /// </summary>
    public class HRFrameworkScope
    {
        /// <summary>
        /// The shared object created by GetInstance and set back to null by CloseFirmLogOffUser.
        /// While it is non-null, GetInstance returns it and ignores its arguments, so a different
        /// server, database or user passed later has no effect until the firm is closed.
        /// </summary>
        private static HRFrameworkScope instance = null;
        /// <summary>
        /// Lock taken both when instance is created in GetInstance and when it is cleared in
        /// CloseFirmLogOffUser, so creation and reset do not interleave.
        /// </summary>
        private static Object syncObject = new object();

        /// <summary>
        /// Value-kind codes numbered 0 to 5, with liczba set apart at 255; the numbers are the
        /// enum's underlying values.
        /// </summary>
        enum ComponentValueType
        {
            Napis = 0,
            Data = 1,
            Slownik = 2,
            Ulamek = 3,
            UlamekJakoCzas = 4,
            LMD = 5,
            liczba = 255,
        }

        /// <summary>
        /// Double-checked creation. The outer null test skips the lock once an instance exists. The
        /// inner test, made while holding the lock, stops a thread that waited on the lock from
        /// building a second instance after another thread has already built one. If the
        /// constructor throws, instance stays null and the next call tries again with its own
        /// arguments.
        /// </summary>
        public static HRFrameworkScope
            GetInstance(string sqlServer, string dbName, string appUser, string appPassword)
        {
            if (instance == null)
            {
                lock (syncObject)
                {
                    if (instance == null)
                    {
                        instance = new HRFrameworkScope(sqlServer, dbName, appUser, appPassword);
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// The order matters: the application instance is entered before OpenFirm is called. An
        /// exception from either step leaves the constructor, so no object is returned without both
        /// steps having run.
        /// </summary>
        public HRFrameworkScope(string sqlServer, string dbName, string appUser, string appPassword)
        {
            EnterInstance();
            OpenFirmLogOnUser(sqlServer, dbName, appUser, appPassword);
        }

        private void EnterInstance()
        {
            try
            {
                // Verify is applied to the status that EnterInstance returns, and online licencing
                // is switched on only after that call has passed Verify.
                SCTUtility.Verify(FKDFAppServices.EnterInstance("ePracownik 3.0", "ePracownik", "epra30", false, true));
                FTemporaryOnlineLicencing.Settings.Online = true;
            }
            catch (Exception)
            {
                // The catch blocks in this class that only contain throw pass the exception on
                // unchanged, with its original stack trace; they add no handling.
                throw;
            }
        }

        private bool OpenFirmLogOnUser(string sqlServer, string dbName, string appUser, string appPassword)
        {
            try
            {
                // A CResult collects exceptions from the call passed to Check. When OpenFirm
                // reports failure, the message names the database and appends the first collected
                // exception's text, or nothing if none was collected.
                CResult result = CResult.New("OpenFirmLogOnUser");
                if (!((bool)result.Check(FKDFAppServices.OpenFirm(sqlServer, dbName, appUser, appPassword, false))))
                {
                    throw new Exception($"Błąd podczas otwarcia bazy {dbName} " + (result.Exceptions.Length > 0 ? result.Exceptions[0].Message : ""));
                }
                // Success returns true and failure throws, so callers never receive false from
                // this method.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void CloseFirmLogOffUser()
        {
            try
            {
                // Nothing happens when no shared instance exists. Otherwise the firm is closed and
                // instance cleared under the lock. Calling this on any object resets the shared
                // instance, including when it is not the object that opened the firm.
                if (instance != null)
                {
                    lock (syncObject)
                    {
                        FKDFAppServices.CloseFirm();
                        instance = null;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Pobiera listę zmodyfikowanych komponentów kadrowych, które jeszcze nie zostały skopiowane do ePracownika
        /// </summary>
        /// <param name="kipConnectionString"></param>
        /// <returns></returns>
        private List<int> GetModifiedElements(string kipConnectionString, DateTime? lastSynchronizationTime)
        {
            // Collects the definition ids whose last_modified is at or after
            // lastSynchronizationTime, in the order the reader returns them. Duplicates are kept,
            // which only adds repeated ids to the IN list built from them. GetHRComponents calls
            // this only when the time has a value other than DateTime.MinValue.
            List<int> result = new List<int>();

            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string sql = @"SELECT definition_id FROM [KD].[ePra_LastTimestamp] WHERE last_modified >= @lastModified";

                SqlCommand command = new SqlCommand(sql, con);
                // AddWithValue infers the SQL type from the boxed DateTime value passed in.
                command.Parameters.AddWithValue("lastModified", lastSynchronizationTime);
                // The 120-second timeout is the same for every SQL command in this class.
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetInt32(0));
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Blanks any text that contains either of the two listed date strings and returns all
        /// other text unchanged. The test is a substring match, so a value such as "1899-12-30
        /// 00:00:00" also becomes empty. GetHRDataForEmployee applies it to every value after
        /// removing double quotes.
        /// </summary>
        private string CheckDate(string value)
        {
            string res = value;

            if (value.Contains("1899-12-30") || value.Contains("1999-11-30"))
            {
                res = "";
            }

            return res;
        }

        #region pobieranie danych kadrowych

        /// <summary>
        /// Returns the element definitions to send, with LastSynchronizationTime set to the local
        /// time at the start of the call. With a usable last sync time, only definitions that SQL
        /// reports as modified since then are read. Without one, every visible element of types 0
        /// to 8 is read. A non-empty licence number must match the application serial number,
        /// ignoring case, or the call throws.
        /// </summary>
        public HRComponent GetHRComponents(string kipConnectionString, DateTime? lastSynchronizationTime, string licenceNumber)
        {
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }

                List<HRComponentModel> HRComponentModelCollection = new List<HRComponentModel>();
                // The time is taken before reading. If the caller passes it back as
                // lastSynchronizationTime, changes made while this read runs have last_modified at
                // or after it and are read again next time.
                HRComponent resultComponentValues = new HRComponent() { LastSynchronizationTime = DateTime.Now };

                List<int> idModifiedElements = new List<int>();
                bool good = false;

                // DateTime.MinValue counts the same as no value: both leave good false and lead to
                // a full read with no id filter.
                if (lastSynchronizationTime.HasValue && lastSynchronizationTime != DateTime.MinValue)
                {
                    idModifiedElements = GetModifiedElements(kipConnectionString, lastSynchronizationTime);
                    good = true;
                }

                // Builds an extra condition from the modified ids. For example, ids 5, 9 and 12
                // give " AND IdElementu IN (5, 9, 12)". With no ids the string stays empty.
                string warunki = "";
                foreach(var match in idModifiedElements)
                {
                    if (warunki.Length == 0)
                        warunki += " AND IdElementu IN (" + match;
                    else
                        warunki += ", " + match;
                }
                // The bracket is closed only when at least one id was added, so an empty list adds
                // no text to the condition.
                if (warunki.Length != 0)
                    warunki += ")";

                // Passes when no sync time was given, or when it was given and at least one id
                // changed. A sync time with no changes skips the COM read entirely and returns an
                // empty Values list.
                if (((good && warunki.Length > 0)) || (!good))
                {
                    // Everything read from KDApp and KDFirm in this method is used only inside
                    // this using block, which is given a span of five minutes.
                    using (var KDGenericClass = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                    {
                        // A null or empty licenceNumber skips the check. Otherwise both sides are
                        // lowercased before the comparison, so "AB12" and "ab12" match.
                        if (!String.IsNullOrEmpty(licenceNumber) && KDGenericClass.KDApp.SerialNumber.ToLower() != licenceNumber.ToLower())
                        {
                            throw new Exception($"System nie jest licencjonowany!");
                        }

                        var KDElementy = KDGenericClass.KDFirm.Elementy;
                        // The condition limits the collection to types 0 to 8 that are not hidden,
                        // plus the optional id list. LiczbaElementow and the indexer then see only
                        // the matching elements.
                        KDElementy.UstawWarunki("typ in (0,1,2,3,4,5,6,7,8) AND ElementUkryty=0 " + warunki);
                        for (int x = 0; x < KDElementy.LiczbaElementow; x++)
                        {
                            var KDElement = KDElementy[x];

                            int typ = (int)KDElement.TypParametru;
                            // Parameter type 4 is reported as 0 in ComponentType. Every other
                            // parameter type passes through as its numeric value.
                            if (typ == 4) { typ = 0; }

                            List<int> elementsIdList = new List<int>();
                            string dictionaryName = "";
                            // Dictionary elements and the dictionary name are read by SQL only
                            // when IdSlownika is positive. Other elements get an empty list and an
                            // empty name.
                            List<HRDictionaryElementsModel> dictionaryElements = KDElement.IdSlownika > 0 ? GetDictionaryElements(KDElement.IdSlownika, kipConnectionString, out dictionaryName) : new List<HRDictionaryElementsModel>();

                            // The element's own indexer walks its linked elements, and their ids
                            // become the Elements list of the model.
                            for (int e = 0; e < KDElement.LiczbaElementowPowiazanych; e++)
                            {
                                elementsIdList.Add(KDElement[e].IdElementu);
                            }

                            // PrintDescription repeats Nazwa. Type carries the element kind, while
                            // ComponentType carries the adjusted parameter type, so the two fields
                            // come from different properties.
                            HRComponentModelCollection.Add(new HRComponentModel
                            {
                                Id = KDElement.IdElementu,
                                Name = KDElement.Nazwa,
                                Description = KDElement.Opis,
                                PrintDescription = KDElement.Nazwa,
                                ComponentType = typ,
                                Elements = elementsIdList,
                                DictionaryId = KDElement.IdSlownika,
                                DictionaryName = dictionaryName,
                                DictionaryElements = dictionaryElements,
                                Type = (int)KDElement.Typ
                            });
                        }
                    }
                }

                // Values is assigned even when the COM block was skipped, so the result always
                // carries a list, possibly empty.
                resultComponentValues.Values = HRComponentModelCollection;
                return resultComponentValues;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda pobiera listę wartości dla komponentów kadrowych podanych jako parametr metody
        /// Metoda zwraca listę obiektów klasy HRComponentValues
        /// </summary>
        /// <param name="componentIds">
        /// Lista zmiennych typu int z Id elementu.
        /// Lista zawiera ID elementów kadrowych o ID 
        /// jak w KIP-ie, zawiera elementy zgrupowane.
        /// </param>
        /// <param name="kipConnectionString">
        /// String z danymi do połączenia z KIP-em
        /// </param>
        /// <returns>
        /// Metoda zwraca listę obiektów klasy HRComponentValues.
        /// </returns>
        public List<HRComponentValues> GetHRComponentValues(List<int> componentIds,
                                                          List<int> employeeIds,
                                                          string synchronizationTemplates,
                                                          DateTime? lastSynchronizationTime,
                                                          string kipConnectionString,
                                                          string template,
                                                          int? employeesIdFrom,
                                                          int? employeesIdTo)
        {
            // prac and error are declared outside the try so the outer catch can name the last
            // employee touched and the step that was running.
            MxKdPracownik prac = null;
            string error = "";

            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }

                List<HRComponentValues> HRComponentValuesCollection = new List<HRComponentValues>();
                // One timestamp, taken before any reading, is shared by every HRComponentValues
                // returned.
                DateTime currentSynchronizationTime = DateTime.Now;
                // Employee ids allowed by the synchronization templates. Both the full scan by
                // position and the incremental path skip employees outside this list. The explicit
                // employeeIds path does not use it and checks existence in SQL instead.
                List<int> validEmployeesId = CommonRepository.GetUsersAccordingToTemplates(kipConnectionString, synchronizationTemplates);

                // Missing bounds default to 0 and 10000. They bound the position j in the employee
                // collection, not employee ids: from 100 to 199 processes positions 100 through
                // 199 inclusive.
                if (employeesIdFrom == null) { employeesIdFrom = 0; }
                if(employeesIdTo == null) { employeesIdTo = 10000; }

                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                {
                    // A null or minimum sync time means a full read. Otherwise only the pairs of
                    // employee and definition changed since then are read.
                    if (lastSynchronizationTime == null || lastSynchronizationTime == DateTime.MinValue)
                    {
                        var KDElementy = kdFAppObjectScope.KDFirm.Elementy;
                        var KDPracownicy = kdFAppObjectScope.KDFirm.Pracownicy;
                        // Without explicit ids, the whole employee collection is walked by
                        // position.
                        if(employeeIds == null || employeeIds.Count == 0)
                        {
                            // The loop visits every position and acts only inside the bounds, so
                            // the bounds reduce the values read but not the number of iterations.
                            for (int j = 0; j < kdFAppObjectScope.KDFirm.Pracownicy.LiczbaPracownikow; j++)
                            {
                                if(j >= employeesIdFrom && j <= employeesIdTo)
                                {
                                    // error records the current step for the outer catch: (1) is
                                    // the scan by position, (2) the explicit ids, (3) the
                                    // incremental path.
                                    error = $"(1) get_Pracownik({j})";
                                    prac = kdFAppObjectScope.KDFirm.Pracownicy[j];
                                    if (validEmployeesId.Contains(prac.IdPracownika))
                                    {
                                        for (int i = 0; i < componentIds.Count; i++)
                                        {
                                            // Filtering by one id leaves the wanted element at
                                            // index 0. The filter is set again for each component
                                            // of each employee.
                                            KDElementy.UstawWarunki("IdElementu=" + componentIds[i]);
                                            try
                                            {
                                                // A failure for one employee and element is logged
                                                // with both identities and skipped, so the remaining
                                                // pairs are still read.
                                                HRComponentValuesCollection.AddRange(GetHRDataForEmployee(prac, KDElementy[0], currentSynchronizationTime));
                                            }
                                            catch (Exception e)
                                            {
                                                string more = "ID Pracownika: " + (prac == null ? "" : prac.IdPracownika.ToString()) + ", element kadrowy: " + KDElementy[0].Nazwa;
                                                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, $"Błąd: GetHRComponentValues, dodatkowe szczegóły błędu: {more}");
                                                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, e);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Explicit ids that the employees view does not contain are skipped
                            // without a log entry.
                            foreach(var employeeId in employeeIds)
                            {
                                if (CheckEmployeeExist(employeeId, kipConnectionString))
                                {
                                    for (int i = 0; i < componentIds.Count; i++)
                                    {
                                        // The step note is refreshed for every component, so the
                                        // outer catch reports the employee being processed.
                                        error = $"(2) IdPracownika={employeeId}";
                                        KDElementy.UstawWarunki("IdElementu=" + componentIds[i]);
                                        // The employee filter is reapplied for every component and
                                        // gives the same employee each time. It is set after the
                                        // element filter and read right after it.
                                        KDPracownicy.UstawWarunki("IdPracownika=" + employeeId);
                                        prac = KDPracownicy[0];
                                        try
                                        {
                                            HRComponentValuesCollection.AddRange(GetHRDataForEmployee(prac, KDElementy[0], currentSynchronizationTime));
                                        }
                                        catch (Exception e)
                                        {
                                            string more = "ID Pracownika: " + (prac == null ? "" : prac.IdPracownika.ToString()) + ", element kadrowy: " + KDElementy[0].Nazwa;
                                            CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, $"Błąd: GetHRComponentValues, dodatkowe szczegóły błędu: {more}");
                                            CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, e);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Employee and definition pairs changed since the sync time, built by
                        // GetModifiedHRComponent. Rows linked to a pattern are moved to the
                        // pattern's employees, and rows with no employee are spread to all active
                        // employees.
                        Dictionary<int, List<int>> modifiedHRComponent = GetModifiedHRComponent(componentIds, lastSynchronizationTime, kipConnectionString);
                        var KDElementy = kdFAppObjectScope.KDFirm.Elementy;
                        var KDPracownicy = kdFAppObjectScope.KDFirm.Pracownicy;
                        foreach (var modHRComponent in modifiedHRComponent)
                        {
                            // In this path only employees allowed by the templates are read.
                            // Others are dropped without a log entry.
                            if (validEmployeesId.Contains(modHRComponent.Key))
                            {
                                error = $"(3) IdPracownika={modHRComponent.Key}";
                                // Filters the collection by the same employee that KDPracownicy is
                                // filtered by inside the loop below.
                                kdFAppObjectScope.KDFirm.Pracownicy.UstawWarunki("IdPracownika=" + modHRComponent.Key);
                                foreach (int componentId in modHRComponent.Value)
                                {
                                    KDElementy.UstawWarunki("IdElementu=" + componentId);
                                    KDPracownicy.UstawWarunki("IdPracownika=" + modHRComponent.Key);
                                    prac = KDPracownicy[0];
                                    try
                                    {
                                        HRComponentValuesCollection.AddRange(GetHRDataForEmployee(prac, KDElementy[0], currentSynchronizationTime));
                                    }
                                    catch (Exception e)
                                    {
                                        string more = "ID Pracownika: " + (prac == null ? "" : prac.IdPracownika.ToString()) + ", element kadrowy: " + KDElementy[0].Nazwa;
                                        CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, $"Błąd: GetHRComponentValues, dodatkowe szczegóły błędu: {more}");
                                        CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, e);
                                    }
                                }
                            }
                        }
                    }
                }

                return HRComponentValuesCollection;
            }
            catch (Exception e)
            {
                // The outer catch builds a message from the last employee, the exception text and
                // its stack trace, logs the step held in error, and throws a new Exception.
                // Callers therefore get only text, with no inner exception attached.
                string message = (prac == null ? "" : "ID Pracownika: " + prac.IdPracownika.ToString()) + " " + e.Message + " " + e.StackTrace;
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, $"Błąd: GetHRComponentValues (1) Dodatkowy opis: {error}");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, (prac == null ? "Błąd niezwiązany z danymi pracownika" : "ID Pracownika: " + prac.IdPracownika.ToString()));
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, e);
                throw new Exception(message);
            }
        }


        private bool CheckEmployeeExist(int employeeId, string kipConnectionString)
        {
            // False unless the count read is positive. An employee id with no row in the view
            // gives false.
            bool result = false;
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string sql = "SELECT COUNT(*) FROM [KD].[VV_PRACOWNICY] WHERE id = @employeeId";

                SqlCommand command = new SqlCommand(sql, con);
                command.Parameters.AddWithValue("employeeId", employeeId);
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = reader.GetInt32(0) > 0;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads every element of one dictionary with its shortcut, sorted by kolejnosc descending,
        /// and reports kolejnosc negated as Lp. For example, kolejnosc 3, 2 and 1 arrive in that
        /// order as Lp -3, -2 and -1. dictionaryName stays empty when the dictionary has no
        /// elements.
        /// </summary>
        public List<HRDictionaryElementsModel> GetDictionaryElements(int dictionaryId, string kipConnectionString, out string dictionaryName)
        {
            dictionaryName = "";
            List<HRDictionaryElementsModel> result = new List<HRDictionaryElementsModel>();

            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string sql = @"SELECT e.id_elementu, e.kolejnosc * (-1) as lp, e.wartosc, s.nazwa, el.Shortcut as skrot
                    FROM [KD].[VV_ELEMENTY_SLOWNIKA] e
                    JOIN [KD].[VV_SLOWNIKI] s ON e.id_slownika = s.id
                    JOIN [SSCommon].[STElements] el ON el.ElementId = e.id_elementu
                    WHERE id_slownika = @dictionaryId ORDER BY kolejnosc DESC";

                SqlCommand command = new SqlCommand(sql, con);
                command.Parameters.AddWithValue("dictionaryId", dictionaryId);
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Every row comes from the same dictionary, so overwriting the name on
                        // each row leaves that dictionary's name.
                        dictionaryName = reader.GetString(3);
                        // GetString and GetInt32 do not accept NULL, so every row needs a value, a
                        // shortcut and an order number.
                        result.Add(new HRDictionaryElementsModel
                        {
                            IdERP = reader.GetInt32(0),
                            Lp = reader.GetInt32(1),
                            ElementName = reader.GetString(2),
                            ElementShortcut = reader.GetString(4)
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each employee id to the distinct definition ids changed since
        /// lastSynchronizationTime, taken from HRV_ROWS rows whose definition is in componentIds.
        /// Definitions are listed in first-seen order per employee.
        /// </summary>
        private Dictionary<int, List<int>> GetModifiedHRComponent(List<int> componentIds, DateTime? lastSynchronizationTime, string kipConnectionString)
        {
            Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();

            // Joins the ids with commas for the IN clause, so 4, 7 and 9 give "4,7,9". The text is
            // built from ints, so it holds only integer text and commas.
            string components = "";
            foreach (int component in componentIds)
            {
                components += components.Length == 0 ? component.ToString() : "," + component.ToString();
            }

            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                // The left join attaches the KWP_ITEMS rows whose wzorzec equals the row's
                // employee, and ISNULL turns a missing match into 0. One HRV row yields one result
                // row per matched item.
                string sql = $@"SELECT definition_id, hrv_rows.employee_id as pracownik, ISNULL(kwp_items.pracownik, 0) as wzorzec_pracownik
                  FROM[KD].[HRV_ROWS] hrv_rows LEFT OUTER JOIN
                  [KD].[KWP_ITEMS] kwp_items on hrv_rows.employee_id = kwp_items.wzorzec
                  WHERE hrv_rows.last_change >= @lastSynchronizationTime AND hrv_rows.definition_id in ({components})";

                SqlCommand command = new SqlCommand(sql, con);
                // The same sync time is compared against last_change, so rows changed at exactly
                // that instant are included.
                command.Parameters.AddWithValue("lastSynchronizationTime", lastSynchronizationTime);
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int employeeId = 0;
                        int defId = reader.GetInt32(0);

                        // A matched item's pracownik takes the place of the row's employee;
                        // otherwise the row's own employee is used. For example, a row for
                        // employee 50 matched to an item with pracownik 120 is keyed under 120.
                        if(reader.GetInt32(2) > 0)
                        {
                            employeeId = reader.GetInt32(2);
                        }
                        else
                        {
                            employeeId = reader.GetInt32(1);
                        }
                            

                        // An id of 0 after that choice means the row names no single employee, and
                        // it goes to the branch that spreads it to all active employees.
                        if(employeeId != 0)
                        {
                            // A new employee gets a list holding this definition; a known employee
                            // gets it appended only if it is not already there.
                            if (!result.ContainsKey(employeeId))
                            {
                                result.Add(employeeId, new List<int>() { defId });
                            }
                            else
                            {
                                if (!result[employeeId].Contains(defId))
                                {
                                    result[employeeId].Add(defId);
                                }
                            }
                        }
                        else
                        {
                            // The active employee list is read from the database again for every
                            // such row, and each of them receives the definition with the same
                            // duplicate check.
                            List<int> activeEmployees = CommonRepository.GetActiveEmployees(kipConnectionString);

                            foreach (int empId in activeEmployees)
                            {
                                if (!result.ContainsKey(empId))
                                {
                                    result.Add(empId, new List<int>() { defId });
                                }
                                else
                                {
                                    if (!result[empId].Contains(defId))
                                    {
                                        result[empId].Add(defId);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        #region Pobiranie danych ze składników kadrowych dla danego pracownika 


        /// <summary>
        /// Metoda pobiera wartości ze skladnika kadrowego dla pracownika.
        /// Metoda zwraca listę obiektów klasy HRComponentValues
        /// </summary>
        /// <param name="prac">
        /// Pracownik z KIP-a
        /// </param>
        /// <param name="element">
        /// Składnik kadrowy z KIP-a.
        /// </param>
        /// <returns>
        /// Lista obiektów klasy HRComponentValues.
        /// </returns>
        #region

        private List<HRComponentValues> GetHRDataForEmployee(IMxKdPracownik prac, IMxKdElement element, DateTime lastSynchronizationTime)
        {
            // Builds one HRComponentValues holding every dated value of one element for one
            // employee. The returned list always has exactly one entry, whose Values may be empty.
            List<HRComponent2EmployeeModel> model = new List<HRComponent2EmployeeModel>();
            List<HRComponentValues> result = new List<HRComponentValues>();
            // The same DaneKadrowe object is cleared and reloaded for each call, so nothing loaded
            // for an earlier element remains.
            IMxKdDaneKadrowe kadrowe = prac.DaneKadrowe;
            // The end date reported for the value being emitted; it is recomputed for each value.
            DateTime? checkedEndDate = null;

            // Elements of the grouped-attribute kind are not read here, and give an entry with an
            // empty Values list.
            if (element.Typ != MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany)
            {
                //Przekonwertowac obiekt klasy MxKdElement na HRComponent
                kadrowe.WyczyscKolekcje();
                kadrowe.DataObowiazywania(new DateTime(2000, 01, 01), R2PAPICommon.GetMaxKIPDateValue());
                kadrowe.DodajElement(element.Nazwa);
                
                // With more than one record, every value j of every record vi is emitted with
                // those indexes. Otherwise only record 0 is read, its rows carry the indexes "0",
                // and values of LMD parameter type are left out.
                if (kadrowe[0] > 1)
                {

                    for (int vi = 0; vi < kadrowe[0]; vi++)
                    {

                        // The number of values in record vi is read again on every pass, because
                        // the lookahead below also needs it.
                        for (int j = 0; j < kadrowe.get_LiczbaWartosci(0, vi); j++)
                        {

                            var wartKadr = kadrowe.get_WartoscKadrowa(0, vi, j);

                            // Starts from the value's own end date, which is kept unless the
                            // open-ended case below applies.
                            checkedEndDate = wartKadr.DataObowiazywaniaDo;
                            // An open-ended value, one ending on the maximum KIP date, that is
                            // followed by another value in the same record is reported as ending
                            // the day before the next one starts. A next value starting on the
                            // 10th gives an end on the 9th.
                            if (wartKadr.DataObowiazywaniaDo == R2PAPICommon.GetMaxKIPDateValue() && kadrowe.get_LiczbaWartosci(0, vi) > (j + 1))
                            {
                                var nextWartKadr = kadrowe.get_WartoscKadrowa(0, vi, j + 1);
                                checkedEndDate = nextWartKadr.DataObowiazywaniaOd.AddDays(-1);
                            }

                            // A grouped value gives one model row per part, keyed by the part's
                            // element id, with the outer element as HRMainComponentId. Plain and
                            // dictionary values give one row each, with no main id.
                            if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscZgrupowana)
                            {
                                mxKD.IMxKdWartoscKadrowaZgrupowana p = wartKadr as mxKD.IMxKdWartoscKadrowaZgrupowana;
                                for (int wzg = 0; wzg < p.LiczbaElementow; wzg++)
                                {
                                    // Startdate comes from the grouped value itself, and
                                    // FinishDate is the adjusted end date. Double quotes are
                                    // removed from the value text before CheckDate runs.
                                    model.Add(new HRComponent2EmployeeModel
                                    {
                                        EmployeeId = prac.IdPracownika,
                                        HRMainComponentId = element.IdElementu,
                                        HRComponentId = p[wzg].IdElementu,
                                        Value = CheckDate(p.get_Wartosc(wzg).Wartosc.ToString().Replace("\"","")),
                                        DataIndex = vi.ToString(),
                                        ValueIndex = j.ToString(),
                                        Startdate = p.DataObowiazywaniaOd,
                                        FinishDate = checkedEndDate

                                    });
                                }
                            }
                            else if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscKadrowa)
                            {
                                // A plain value is used through the interface it already has, with
                                // no cast needed.
                                mxKD.IMxKdWartoscKadrowa k = wartKadr;
                                model.Add(new HRComponent2EmployeeModel
                                {
                                    EmployeeId = prac.IdPracownika,
                                    HRMainComponentId = null,
                                    HRComponentId = element.IdElementu,
                                    Value = CheckDate(k.Wartosc.ToString().Replace("\"", "")),
                                    DataIndex = vi.ToString(),
                                    ValueIndex = j.ToString(),
                                    Startdate = k.DataObowiazywaniaOd,
                                    FinishDate = checkedEndDate
                                });
                            }
                            else if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscSlownikowa)
                            {
                                // Dictionary values report their Wartosc text, which goes through
                                // the same quote removal and CheckDate step.
                                mxKD.IMxKdWartoscKadrowaSlownik p = wartKadr as mxKD.IMxKdWartoscKadrowaSlownik;
                                model.Add(new HRComponent2EmployeeModel
                                {
                                    EmployeeId = prac.IdPracownika,
                                    HRMainComponentId = null,
                                    HRComponentId = element.IdElementu,
                                    Value = CheckDate(p.Wartosc.ToString().Replace("\"", "")),
                                    DataIndex = vi.ToString(),
                                    ValueIndex = j.ToString(),
                                    Startdate = p.DataObowiazywaniaOd,
                                    FinishDate = checkedEndDate
                                });
                            }

                        }
                    }


                }
                else
                {
                    // Single-record path: only record 0 is read, and its values are emitted with
                    // DataIndex and ValueIndex "0".
                    for (int j = 0; j < kadrowe.get_LiczbaWartosci(0, 0); j++)
                    {
                        var wartKadr = kadrowe.get_WartoscKadrowa(0, 0, j);
                        // The same open-ended adjustment is applied here, looking ahead within
                        // record 0.
                        checkedEndDate = wartKadr.DataObowiazywaniaDo;
                        if (wartKadr.DataObowiazywaniaDo == R2PAPICommon.GetMaxKIPDateValue() && kadrowe.get_LiczbaWartosci(0, 0) > (j + 1))
                        {
                            var nextWartKadr = kadrowe.get_WartoscKadrowa(0, 0, j + 1);
                            checkedEndDate = nextWartKadr.DataObowiazywaniaOd.AddDays(-1);
                        }

                        if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscZgrupowana)
                        {
                            mxKD.IMxKdWartoscKadrowaZgrupowana p = wartKadr as mxKD.IMxKdWartoscKadrowaZgrupowana;
                            for (int wzg = 0; wzg < p.LiczbaElementow; wzg++)
                            {
                                 
                                // Inside a grouped value, parts of LMD parameter type are skipped
                                // one by one. For plain and dictionary values, the element's own
                                // parameter type decides instead.
                                if (p[wzg].TypParametru != MxKdTypParametruElementu.MxKdParametrElementuLMD)
                                {
                                    model.Add(new HRComponent2EmployeeModel
                                    {
                                        EmployeeId = prac.IdPracownika,
                                        HRMainComponentId = element.IdElementu,
                                        HRComponentId = p[wzg].IdElementu,
                                        Value = CheckDate(p.get_Wartosc(wzg).Wartosc.ToString().Replace("\"", "")),
                                        DataIndex = "0",
                                        ValueIndex = "0",
                                        Startdate = p.DataObowiazywaniaOd,
                                        FinishDate = checkedEndDate
                                    });
                                }
                            }
                        }
                        else if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscKadrowa)
                        {
                            mxKD.IMxKdWartoscKadrowa k = wartKadr;

                            // A plain value is emitted only when the element's parameter type is
                            // not LMD.
                            if (element.TypParametru != MxKdTypParametruElementu.MxKdParametrElementuLMD)
                            {
                                model.Add(new HRComponent2EmployeeModel
                                {
                                    EmployeeId = prac.IdPracownika,
                                    HRMainComponentId = null,
                                    HRComponentId = element.IdElementu,
                                    Value = CheckDate(k.Wartosc.ToString().Replace("\"", "")),
                                    DataIndex = "0",
                                    ValueIndex = "0",
                                    Startdate = k.DataObowiazywaniaOd,
                                    FinishDate = checkedEndDate
                                });
                            }
                        }
                        else if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscSlownikowa)
                        {
                            mxKD.IMxKdWartoscKadrowaSlownik p = wartKadr as mxKD.IMxKdWartoscKadrowaSlownik;
                            if (element.TypParametru != MxKdTypParametruElementu.MxKdParametrElementuLMD)
                            {
                                model.Add(new HRComponent2EmployeeModel
                                {
                                    EmployeeId = prac.IdPracownika,
                                    HRMainComponentId = null,
                                    HRComponentId = element.IdElementu,
                                    Value = CheckDate(p.Wartosc.ToString().Replace("\"", "")),
                                    DataIndex = "0",
                                    ValueIndex = "0",
                                    Startdate = p.DataObowiazywaniaOd,
                                    FinishDate = checkedEndDate
                                });
                            }
                        }

                    }
                }



            }

            // The entry is added whether or not any rows were found, so callers always receive
            // exactly one entry per call.
            result.Add(new HRComponentValues { LastSynchronizationTime = lastSynchronizationTime, Values = model });

            return result;
        }

        #endregion
        #endregion
        #endregion

        #region Zapisywanie danych z modułu ePracownika
        /// <summary>
        /// Writes values sent from ePracownik into the HR data and returns the same list, with
        /// Status and, on failure, Error set on each item. Items with a parent name are written
        /// into grouped values of that parent, in one batch per parent. Items without one are
        /// written in one batch per element name. Within a batch, items are sorted by employee, and
        /// changes are saved when the employee changes and after the last item.
        /// </summary>
        public List<HRData> SaveHRDataCollection(List<HRData> hrDataCollection)
        {
            string employeeErr = "";
            // Both fraction-type branches take the currency decimal separator of the current
            // culture. It replaces both '.' and ',', so "12.5" and "12,5" both become "12,5" under
            // a culture that uses a comma.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
            string decimalSeparator = ci.NumberFormat.CurrencyDecimalSeparator;
            CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, $"Decimal separator: {decimalSeparator}");
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }

                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                {
                    // These handles carry over between items. kadrowe and wzgr or wart opened for
                    // one item are reused by the following items of the same employee, and saved
                    // when the employee changes.
                    MxKdPracownik prac = null;
                    IMxKdDaneKadrowe kadrowe = null;
                    IMxKdWartoscKadrowa wart = null;
                    IMxKdWartoscKadrowa wartDate = null;
                    IMxKdWartoscKadrowaZgrupowana wzgr1 = null;
                    IMxKdWartoscKadrowaZgrupowana wzgr = null;

                    // Set true only when the last stored value has exactly the item's start and
                    // finish dates, so the item writes into that value instead of adding one.
                    bool goodDate = false;

                    MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;
                    // An empty string, not null, marks an item without a parent. Each distinct
                    // parent name becomes one batch in the first loop below.
                    var parents = hrDataCollection.Where(c => c.ParentComponentName != "").Select(c => c.ParentComponentName).Distinct();
                    // Items with no parent are batched by element name in the second loop.
                    var single = hrDataCollection.Where(c => c.ParentComponentName == "").Select(c => c.ComponentName).Distinct();

                    HRData prevHRData = null;

                    foreach (var elemName in parents)
                    {
                        // Sorting by employee makes each employee's items contiguous, so save
                        // points fall only between employees.
                        List<HRData> data = hrDataCollection.Where(c => c.ParentComponentName == elemName).OrderBy(e => e.EmployeeId).ToList();
                        // Starts at 0, so the first item of the batch opens its employee unless
                        // that employee's id is 0.
                        int prevEmployeeId = 0;
                        int currRecord = 0;
                        foreach (HRData hr in data)
                        {
                            try
                            {
                                prevHRData = hr;
                                MxKdElementy elements = kdFAppObjectScope.KDFirm.Elementy;
                                // Looks up the element by name, with single quotes doubled for the
                                // condition string, so O'Brien becomes O''Brien. elements[0] is
                                // then the first match.
                                elements.UstawWarunki($@"Nazwa = '{hr.ComponentName?.Replace("'", "''")}'");

                                // Only fraction and empty parameter types get their decimal
                                // separator rewritten; other types keep the text as sent.
                                bool needParseValue = elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuUlamek || elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuPusty;
                                if (needParseValue)
                                {
                                    string correctedValue = hr.Value.Replace(".", decimalSeparator).Replace(",", decimalSeparator);
                                    CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, $"(3) hr.Value with correct decimal separator: {correctedValue}");
                                    hr.Value = correctedValue;
                                }

                                // Both are reset for each item, so a value matched for one
                                // employee is not treated as matched for the next.
                                goodDate = false;
                                wzgr1 = null;

                                //Ustawienie Daty Start
                                if (hr.Start == DateTime.MinValue)
                                {
                                    // A start left at DateTime.MinValue becomes 1 January 1753
                                    // before it is compared or written.
                                    hr.Start = new DateTime(1753, 1, 1);
                                }
                                // Ustawienie daty Finish
                                if (hr.Finish == DateTime.MinValue)
                                {
                                    // A missing finish becomes the maximum KIP date, which makes
                                    // the value open-ended.
                                    hr.Finish = R2PAPICommon.GetMaxKIPDateValue();
                                }
                                // Each item starts with Status false. Status becomes true only
                                // when its employee's changes are saved.
                                hr.Status = false;
                                // Note included in the outer log if something outside the per-item
                                // try fails.
                                employeeErr = $"Current employeeId: {hr.EmployeeId} , before employeeId: {prevEmployeeId}";
                                // For each new employee, the previous employee's pending grouped
                                // value is saved and their items marked. Then the new employee's
                                // data for the parent element are loaded over the full date range.
                                if (hr.EmployeeId != prevEmployeeId)
                                {


                                    // wzgr is non-null from the first opened employee onward, so
                                    // this save is skipped only before any employee has been
                                    // opened.
                                    if (wzgr != null)
                                    {
                                        kadrowe.ZapiszZmiany();
                                        //ustawienie statusu na true
                                        foreach (var d in data.Where(c => c.EmployeeId == prevEmployeeId && c.ParentComponentName == hr.ParentComponentName))
                                        {
                                            d.Status = true;
                                        }
                                    }

                                    // The filter leaves this employee at index 0 of the
                                    // collection.
                                    pracownicy.UstawWarunki("IdPracownika=" + hr.EmployeeId);
                                    
                                    prac = pracownicy[0];

                                    kadrowe = prac.DaneKadrowe;
                                    // Allows edits in closed periods for this data set, and is set
                                    // each time the data set is fetched.
                                    kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                    kadrowe.WyczyscKolekcje();
                                    // The widest possible window, so every record of the element
                                    // is loaded.
                                    kadrowe.DataObowiazywania(DateTime.MinValue, DateTime.MaxValue);
                                    kadrowe.DodajElement(hr.ParentComponentName);

                                    // When values exist, the last value of the last record is
                                    // compared with the item. Start and finish must both match as
                                    // short date strings, which ignores time of day.
                                    if (kadrowe.get_LiczbaWartosci(0, 0) != 0)
                                    {
                                        wzgr1 = (kadrowe.get_WartoscKadrowa(0, kadrowe[0] - 1, kadrowe.get_LiczbaWartosci(0, kadrowe[0] - 1) - 1) as IMxKdWartoscKadrowaZgrupowana);

                                        if (wzgr1.DataObowiazywaniaOd.ToShortDateString() == hr.Start.ToShortDateString())
                                        {
                                            if (wzgr1.DataObowiazywaniaDo.ToShortDateString() == hr.Finish.ToShortDateString())
                                            {
                                                goodDate = true;
                                            }
                                        }
                                        // A value that does not match and is open-ended is closed
                                        // on the day before the new start and saved. A new start
                                        // on the 15th ends the old value on the 14th.
                                        if (!goodDate && wzgr1.DataObowiazywaniaDo == R2PAPICommon.GetMaxKIPDateValue())
                                        {
                                            wzgr1.DataObowiazywaniaDo = hr.Start.AddDays(-1);
                                            kadrowe.ZapiszZmiany();
                                        }
                                    }
                                    // Without a match, the data are reloaded and a fresh value is
                                    // added. OperationType 0 adds a value to the last record, and
                                    // 1 adds a new record. Any other code adds nothing.
                                    if (!goodDate)
                                    {
                                        kadrowe.WyczyscKolekcje();
                                        kadrowe.DataObowiazywania(DateTime.MinValue, DateTime.MaxValue);
                                        kadrowe.DodajElement(hr.ParentComponentName);
                                        if (hr.OperationType == 0)
                                        {
                                            wzgr = kadrowe.DodajWartoscKadrowa(0, kadrowe[0] - 1, hr.Start, hr.Finish) as mxKD.IMxKdWartoscKadrowaZgrupowana;
                                        }
                                        // Both tests run, but an item has only one OperationType,
                                        // so at most one add happens.
                                        if (hr.OperationType == 1)
                                        {
                                            wzgr = kadrowe.DodajDanaKadrowa(0, hr.Start, hr.Finish) as mxKD.IMxKdWartoscKadrowaZgrupowana;
                                        }
                                    }
                                    else
                                    {
                                        // With matching dates, the item writes into the existing
                                        // last value instead of adding a new one.
                                        wzgr = wzgr1;
                                    }

                                }

                                // The part to write is chosen by DataIndex, except for the parent
                                // named "Obiady", which always uses part 0. The cast gives null
                                // for parts that are not dictionary values.
                                mxKD.IMxKdWartoscKadrowaSlownik wartDict = (hr.ParentComponentName == "Obiady" ? wzgr.get_Wartosc(0) : wzgr.get_Wartosc(hr.DataIndex)) as mxKD.IMxKdWartoscKadrowaSlownik;

                                // A dictionary part with non-empty text is set by position. The
                                // loop steps NumerWartosc through the dictionary entries until
                                // Wartosc equals hr.Value, and leaves the match selected.
                                if (wartDict != null && !string.IsNullOrEmpty(hr.Value))
                                {
                                    bool found = false;

                                    MxKdSlownik slownik = wartDict.Slownik;

                                    for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                    {
                                        wartDict.NumerWartosc = dict;

                                        if (wartDict.Wartosc == hr.Value)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    // When no entry matches, NumerWartosc is set to 999999, the
                                    // text is added to the dictionary, and on success the changes
                                    // are saved. After a pause, the data are reloaded and the
                                    // search repeated so the new entry can be selected.
                                    if (!found)
                                    {
                                        wartDict.NumerWartosc = 999999;

                                        if (AddDictionaryElement(hr.Value, slownik.IdSlownika))
                                        {
                                            kadrowe.ZapiszZmiany();

                                            // The thread sleeps for 30 seconds, and the whole
                                            // request waits with it, before the data are read
                                            // again.
                                            System.Threading.Thread.Sleep(30000);
                                            kadrowe = prac.DaneKadrowe;
                                            kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                            kadrowe.WyczyscKolekcje();
                                            kadrowe.DodajElement(hr.ParentComponentName);
                                            kadrowe.DataObowiazywania(DateTime.MinValue, DateTime.MaxValue);
                                            // After the reload, the last value of the last record
                                            // becomes wzgr, so later items of this employee write
                                            // into it. The part is chosen by DataIndex here.
                                            wzgr = kadrowe.get_WartoscKadrowa(0, kadrowe[0] - 1, kadrowe.get_LiczbaWartosci(0, kadrowe[0] - 1) - 1) as IMxKdWartoscKadrowaZgrupowana;
                                            wartDict = wzgr.get_Wartosc(hr.DataIndex) as IMxKdWartoscKadrowaSlownik;
                                            slownik = wartDict.Slownik;

                                            for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                            {
                                                wartDict.NumerWartosc = dict;
                                                if (wartDict.Wartosc == hr.Value)
                                                {
                                                    found = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Parts that are not dictionary values, and empty texts, are
                                    // written directly as text into the chosen part.
                                    if (hr.ParentComponentName == "Obiady")
                                    {
                                        wzgr.get_Wartosc(0).Wartosc = hr.Value;
                                    }
                                    else
                                    {
                                        wzgr.get_Wartosc(hr.DataIndex).Wartosc = hr.Value;
                                    }
                                }

                                // Recorded only after a successful write, and compared with the
                                // next item's employee.
                                prevEmployeeId = hr.EmployeeId;

                                // After the last item of the batch, the changes are saved and this
                                // employee's items marked, because no later employee change will
                                // trigger it.
                                if (currRecord + 1 == data.Count)
                                {
                                    if (wzgr != null)
                                    {
                                        kadrowe.ZapiszZmiany();
                                        //ustawienie statusu na true
                                        foreach (var d in data.Where(c => c.EmployeeId == prevEmployeeId && c.ParentComponentName == hr.ParentComponentName))
                                        {
                                            d.Status = true;
                                        }
                                    }
                                }

                                currRecord++;
                            }
                            catch (Exception e)
                            {
                                // A failure marks every record of the failing record's employee
                                // for this parent as not saved and stores the message and stack
                                // trace on them.
                                string message = $"Błąd podczas zapisu danych kadrowych. Id Pracownika: {hr.EmployeeId}, element kadrowy zgrupowany: {hr.ParentComponentName}. " + Environment.NewLine + e.Message;
                                string stackTrace = e.StackTrace;
                                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, message + Environment.NewLine + stackTrace);
                                foreach (var d in data.Where(c => c.EmployeeId == hr.EmployeeId && c.ParentComponentName == hr.ParentComponentName))
                                {
                                    d.Status = false;
                                    d.Error =  message;
                                    d.ErrorStackMessage = stackTrace;
                                }
                            }
                        }
                    }

                    foreach (var elemName in single)
                    {
                        // Items with no parent for this element name, sorted by employee for the
                        // same save-on-change pattern.
                        List<HRData> data = hrDataCollection.Where(c => c.ComponentName == elemName && c.ParentComponentName == "").OrderBy(e => e.EmployeeId).ToList();
                        int prevEmployeeId = 0;
                        int currRecord = 0;
                        foreach (HRData hr in data)
                        {
                            try
                            {
                                // The element is looked up again for each item, to decide on the
                                // decimal rewrite.
                                MxKdElementy elements = kdFAppObjectScope.KDFirm.Elementy;
                                elements.UstawWarunki($@"Nazwa = '{hr.ComponentName?.Replace("'", "''")}'");

                                bool needParseValue = elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuUlamek || elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuPusty;
                                if (needParseValue)
                                {
                                    string correctedValue = hr.Value.Replace(".", decimalSeparator).Replace(",", decimalSeparator);
                                    CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, $"(4) hr.Value with correct decimal separator: {correctedValue}");
                                    hr.Value = correctedValue;
                                }

                                // Reset for each item, together with Status and wartDate below.
                                goodDate = false;

                                hr.Status = false;

                                // wartDate holds the last stored value for the date comparison,
                                // while wart carries over between items of one employee.
                                wartDate = null;

                                //Ustawienie Daty Start
                                if (hr.Start == DateTime.MinValue)
                                {
                                    hr.Start = new DateTime(1753, 1, 1);
                                }
                                // Ustawienie daty Finish
                                if (hr.Finish == DateTime.MinValue)
                                {
                                    hr.Finish = R2PAPICommon.GetMaxKIPDateValue();
                                }
                                
                                // Same pattern as the grouped batch: save and mark the previous
                                // employee, then load this element for the new one over the full
                                // date range.
                                if (hr.EmployeeId != prevEmployeeId)
                                {
                                    if (wart != null)
                                    {
                                        kadrowe.ZapiszZmiany();
                                        foreach (var d in data.Where(c => c.EmployeeId == prevEmployeeId && c.ParentComponentName == "" && c.ComponentName == elemName))
                                        {
                                            d.Status = true;
                                        }
                                    }

                                    pracownicy.UstawWarunki("IdPracownika=" + hr.EmployeeId);
                                    prac = pracownicy[0];

                                    kadrowe = prac.DaneKadrowe;
                                    kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                    kadrowe.WyczyscKolekcje();
                                    kadrowe.DataObowiazywania(DateTime.MinValue, DateTime.MaxValue);
                                    kadrowe.DodajElement(hr.ComponentName);
                                    // Compares the last value of the last record with the item's
                                    // dates, as short date strings.
                                    if (kadrowe.get_LiczbaWartosci(0, 0) != 0)
                                    {
                                        wartDate = kadrowe.get_WartoscKadrowa(0, kadrowe[0] - 1, kadrowe.get_LiczbaWartosci(0, kadrowe[0] - 1) - 1);

                                        if (wartDate.DataObowiazywaniaOd.ToShortDateString() == hr.Start.ToShortDateString())
                                        {
                                            if (wartDate.DataObowiazywaniaDo.ToShortDateString() == hr.Finish.ToShortDateString())
                                            {
                                                goodDate = true;
                                            }
                                        }

                                        // A value that does not match and is open-ended is closed
                                        // the day before the new start and saved before anything
                                        // is added.
                                        if (!goodDate && wartDate.DataObowiazywaniaDo == R2PAPICommon.GetMaxKIPDateValue())
                                        {
                                            wartDate.DataObowiazywaniaDo = hr.Start.AddDays(-1);
                                            kadrowe.ZapiszZmiany();
                                        }
                                    }

                                    if (!goodDate)
                                    {
                                        // The data set is fetched and loaded again, so the add
                                        // below works on the state just saved.
                                        kadrowe = prac.DaneKadrowe;
                                        kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                        kadrowe.WyczyscKolekcje();
                                        kadrowe.DataObowiazywania(DateTime.MinValue, DateTime.MaxValue);
                                        kadrowe.DodajElement(hr.ComponentName);
                                        if (hr.OperationType == 0)
                                        {
                                            wart = kadrowe.DodajWartoscKadrowa(0, kadrowe[0] - 1, hr.Start, hr.Finish);
                                        }
                                        if (hr.OperationType == 1)
                                        {
                                            wart = kadrowe.DodajDanaKadrowa(0, hr.Start, hr.Finish);
                                        }

                                    }
                                    else
                                    {
                                        // With matching dates, the item writes into the last
                                        // stored value.
                                        wart = wartDate;
                                    }

                                }
                                // null when the value is not a dictionary value, which sends the
                                // write to the plain branch below.
                                mxKD.IMxKdWartoscKadrowaSlownik wartDict = wart as mxKD.IMxKdWartoscKadrowaSlownik;

                                // A dictionary value is set by stepping NumerWartosc through the
                                // entries until Wartosc equals hr.Value.
                                if (wartDict != null && !string.IsNullOrEmpty(hr.Value))
                                {
                                    bool found = false;

                                    MxKdSlownik slownik = wartDict.Slownik;

                                    for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                    {
                                        wartDict.NumerWartosc = dict;

                                        if (wartDict.Wartosc == hr.Value)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    // When no entry matches: NumerWartosc is set to 999999, the
                                    // text is added to the dictionary, the changes are saved, and
                                    // after 30 seconds the data are reloaded so the new entry can
                                    // be found.
                                    if (!found)
                                    {
                                        wartDict.NumerWartosc = 999999;

                                        if (AddDictionaryElement(hr.Value, slownik.IdSlownika))
                                        {
                                            kadrowe.ZapiszZmiany();
                                            System.Threading.Thread.Sleep(30000);

                                            kadrowe = prac.DaneKadrowe;
                                            kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                            kadrowe.WyczyscKolekcje();
                                            kadrowe.DataObowiazywania(DateTime.MinValue, DateTime.MaxValue);
                                            kadrowe.DodajElement(hr.ComponentName);
                                            wart = kadrowe.get_WartoscKadrowa(0, kadrowe[0] - 1, kadrowe.get_LiczbaWartosci(0, kadrowe[0] - 1) - 1);
                                            wartDict = wart as IMxKdWartoscKadrowaSlownik;

                                            // The search repeats over the reloaded value and
                                            // leaves NumerWartosc on the entry that equals
                                            // hr.Value.
                                            for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                            {
                                                wartDict.NumerWartosc = dict;
                                                if (wartDict.Wartosc == hr.Value)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Plain values, and empty texts on dictionary values, are
                                    // assigned directly.
                                    wart.Wartosc = hr.Value;
                                }

                                prevEmployeeId = hr.EmployeeId;

                                // The last item triggers the final save and marks its employee's
                                // items.
                                if (currRecord + 1 == data.Count)
                                {
                                    if (wart != null)
                                    {
                                        kadrowe.ZapiszZmiany();
                                        foreach (var d in data.Where(c => c.EmployeeId == prevEmployeeId && c.ParentComponentName == "" && c.ComponentName == elemName))
                                        {
                                            d.Status = true;
                                        }
                                    }
                                }

                                currRecord++;
                            }
                            catch (Exception e)
                            {
                                string message = $"Błąd podczas zapisu danych kadrowych. Id Pracownika: {hr.EmployeeId}, element kadrowy: {elemName}. " + Environment.NewLine + e.Message;
                                string stackTrace = e.StackTrace;
                                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, message + Environment.NewLine + stackTrace);
                                foreach (var d in data.Where(c => c.EmployeeId == hr.EmployeeId && c.ParentComponentName == "" && c.ComponentName == elemName))
                                {
                                    d.Status = false;
                                    d.Error = message;
                                    d.ErrorStackMessage = stackTrace;
                                }
                            }
                        }
                    }
                }

                // Returns the same list that was passed in, with Status and Error changed in
                // place.
                return hrDataCollection;
            }
            catch (Exception e)
            {
                // Failures outside the per-item try blocks, such as the firm check, are logged
                // with the employee note and the list is returned with Status as set so far.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " Pracownik: " + employeeErr);
                return hrDataCollection;
            }
        }
        #region
        /// <summary>
        /// Like SaveHRDataCollection, but grouped items are written per employee and start date.
        /// Records of the parent in force on that start date are removed, and then one new grouped
        /// value is added per distinct EPracownikId and filled. Items without a parent replace the
        /// first value found in their own date window, one item at a time. There is no per-item
        /// catch: any exception ends the call, which logs it and returns the list.
        /// </summary>
        public List<HRData> SaveHRDataCollection2(List<HRData> hrDataCollection)
        {
            // Holds the employee of the group being written, for the outer log.
            string employeeErr = "";
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
            string decimalSeparator = ci.NumberFormat.CurrencyDecimalSeparator;
            CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, $"Decimal separator: {decimalSeparator}");
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }

                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                {
                    MxKdPracownik prac = null;
                    IMxKdDaneKadrowe kadrowe = null;
                    IMxKdWartoscKadrowa wart = null;
                    IMxKdWartoscKadrowa wartDate = null;
                    IMxKdWartoscKadrowaZgrupowana wzgr1 = null;
                    IMxKdWartoscKadrowaZgrupowana wzgr = null;

                    bool goodDate = false;

                    MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;
                    var parents = hrDataCollection.Where(c => c.ParentComponentName != "").Select(c => c.ParentComponentName).Distinct();
                    var single = hrDataCollection.Where(c => c.ParentComponentName == "").Select(c => c.ComponentName).Distinct();

                    foreach (var elemName in parents)
                    {
                        // Each group is one employee and one start date and is written as a unit.
                        // Items with the same employee but different start dates form separate
                        // groups.
                        var groupedData = hrDataCollection.Where(c => c.ParentComponentName == elemName).GroupBy(x => new { x.EmployeeId, x.Start }).ToList();

                        foreach (var grData in groupedData)
                        {
                            int employeeId = grData.Key.EmployeeId;
                            DateTime start = grData.Key.Start;
                            // Sorted by EPracownikId and then DataIndex, so the items of one
                            // EPracownikId are contiguous and share one new value.
                            var orderedGrData = grData.OrderBy(c => c.EPracownikId).ThenBy(c => c.DataIndex);

                            // Starts at -1, so the first item of a group starts a new value unless
                            // its EPracownikId is -1.
                            int epracownikId = -1;
                            employeeErr = $"Current employeeId: {employeeId}";
                            int currRecord = 0;
                            // Only the first new value of a group reloads the employee's data and
                            // clears the existing records.
                            bool first = true;

                            foreach (var hr in orderedGrData)
                            {
                                MxKdElementy elements = kdFAppObjectScope.KDFirm.Elementy;
                                elements.UstawWarunki($@"Nazwa = '{hr.ComponentName?.Replace("'", "''")}'");

                                bool needParseValue = elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuUlamek || elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuPusty;
                                if (needParseValue)
                                {
                                    string correctedValue = hr.Value.Replace(".", decimalSeparator).Replace(",", decimalSeparator);
                                    CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, $"(1) hr.Value with correct decimal separator: {correctedValue}");
                                    hr.Value = correctedValue;
                                }

                                // When EPracownikId changes, the previous value is saved. Items
                                // with that EPracownikId and start date are then marked across the
                                // whole input list, not only in this group.
                                if (epracownikId != hr.EPracownikId)
                                {
                                    if (wzgr != null)
                                    {
                                        kadrowe.ZapiszZmiany();
                                        //ustawienie statusu na true
                                        foreach (var d in hrDataCollection.Where(c => c.EPracownikId == epracownikId && c.Start == start))
                                        {
                                            d.Status = true;
                                        }
                                    }
                                    // The first pass of a group fetches the employee and clears
                                    // what is stored for the start date.
                                    if (first)
                                    {
                                        pracownicy.UstawWarunki("IdPracownika=" + employeeId);
                                        prac = pracownicy[0];

                                        kadrowe = prac.DaneKadrowe;
                                        kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                        kadrowe.WyczyscKolekcje();
                                        // A single-day window from start to start, so only records
                                        // in force on that day are loaded.
                                        kadrowe.DataObowiazywania(start, start);
                                        kadrowe.DodajElement(hr.ParentComponentName);
                                        // Records are removed from the last one down until none
                                        // remain, so the new value replaces whatever was in force
                                        // on the start date.
                                        while (kadrowe[0] > 0)
                                        {
                                            kadrowe.UsunDanaKadrowa(0, kadrowe[0] - 1);
                                        }

                                        first = false;
                                    }
                                    // OperationType 0 adds a value to the last record and 1 adds a
                                    // new record, using each item's own start and finish.
                                    if (hr.OperationType == 0)
                                    {
                                        wzgr = kadrowe.DodajWartoscKadrowa(0, kadrowe[0] - 1, hr.Start, hr.Finish) as mxKD.IMxKdWartoscKadrowaZgrupowana;
                                    }
                                    if (hr.OperationType == 1)
                                    {
                                        wzgr = kadrowe.DodajDanaKadrowa(0, hr.Start, hr.Finish) as mxKD.IMxKdWartoscKadrowaZgrupowana;
                                    }
                                }

                                // The part is chosen by DataIndex, except for "Obiady", which uses
                                // part 0. Parts that are not dictionary values give null.
                                mxKD.IMxKdWartoscKadrowaSlownik wartDict = (hr.ParentComponentName == "Obiady" ? wzgr.get_Wartosc(0) : wzgr.get_Wartosc(hr.DataIndex)) as mxKD.IMxKdWartoscKadrowaSlownik;

                                if (wartDict != null && !string.IsNullOrEmpty(hr.Value))
                                {
                                    bool found = false;

                                    MxKdSlownik slownik = wartDict.Slownik;

                                    for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                    {
                                        wartDict.NumerWartosc = dict;

                                        if (wartDict.Wartosc == hr.Value)
                                        {
                                            found = true;
                                            break;
                                        }
                                    }

                                    if (!found)
                                    {
                                        // When no entry matches: NumerWartosc is set to 999999,
                                        // the text is added to the dictionary, and on success the
                                        // changes are saved before the reload.
                                        wartDict.NumerWartosc = 999999;

                                        if (AddDictionaryElement(hr.Value, slownik.IdSlownika))
                                        {
                                            kadrowe.ZapiszZmiany();

                                            // The 30-second pause blocks the request before the
                                            // data are read again.
                                            System.Threading.Thread.Sleep(30000);
                                            kadrowe = prac.DaneKadrowe;
                                            kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                            kadrowe.WyczyscKolekcje();
                                            kadrowe.DodajElement(hr.ParentComponentName);
                                            // The reload uses the single-day start window and then
                                            // takes the last value of the last record as wzgr.
                                            kadrowe.DataObowiazywania(start, start);
                                            wzgr = kadrowe.get_WartoscKadrowa(0, kadrowe[0] - 1, kadrowe.get_LiczbaWartosci(0, kadrowe[0] - 1) - 1) as IMxKdWartoscKadrowaZgrupowana;
                                            wartDict = wzgr.get_Wartosc(hr.DataIndex) as IMxKdWartoscKadrowaSlownik;
                                            slownik = wartDict.Slownik;

                                            for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                            {
                                                wartDict.NumerWartosc = dict;
                                                if (wartDict.Wartosc == hr.Value)
                                                {
                                                    found = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (hr.ParentComponentName == "Obiady")
                                    {
                                        wzgr.get_Wartosc(0).Wartosc = hr.Value;
                                    }
                                    else
                                    {
                                        wzgr.get_Wartosc(hr.DataIndex).Wartosc = hr.Value;
                                    }
                                }

                                epracownikId = hr.EPracownikId;

                                // A group is saved only after its last item. orderedGrData.Count()
                                // enumerates the sorted group again on each pass.
                                if (wzgr != null)
                                {
                                    if (currRecord + 1 == orderedGrData.Count())
                                    {
                                        kadrowe.ZapiszZmiany();
                                        //ustawienie statusu na true
                                        foreach (var d in hrDataCollection.Where(c => c.EPracownikId == epracownikId && c.Start == start))
                                        {
                                            d.Status = true;
                                        }
                                    }

                                    // currRecord advances only while wzgr is set, so the
                                    // final-save test counts only items written into a value.
                                    currRecord++;
                                }
                            }
                        }
                    }

                    foreach (var elemName in single)
                    {
                        // Sorted by employee. Unlike the grouped branch, every item fetches its
                        // employee again and reloads its own window.
                        List<HRData> data = hrDataCollection.Where(c => c.ComponentName == elemName && c.ParentComponentName == "").OrderBy(e => e.EmployeeId).ToList();
                        int prevEmployeeId = 0;
                        int currRecord = 0;
                        // The loop has no catch, so an exception on one item stops the remaining
                        // items and batches.
                        foreach (HRData hr in data)
                        {
                            MxKdElementy elements = kdFAppObjectScope.KDFirm.Elementy;
                            elements.UstawWarunki($@"Nazwa = '{hr.ComponentName?.Replace("'", "''")}'");

                            bool needParseValue = elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuUlamek || elements[0].TypParametru == MxKdTypParametruElementu.MxKdParametrElementuPusty;
                            if (needParseValue)
                            {
                                string correctedValue = hr.Value.Replace(".", decimalSeparator).Replace(",", decimalSeparator);
                                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, $"(2) hr.Value with correct decimal separator: {correctedValue}");
                                hr.Value = correctedValue;
                            }

                            goodDate = false;

                            hr.Status = false;

                            wartDate = null;

                            //Ustawienie Daty Start
                            if (hr.Start == DateTime.MinValue)
                            {
                                hr.Start = new DateTime(1753, 1, 1);
                            }
                            // Ustawienie daty Finish
                            if (hr.Finish == DateTime.MinValue)
                            {
                                hr.Finish = R2PAPICommon.GetMaxKIPDateValue();
                            }
                            // An employee change saves the previous employee's pending value and
                            // marks their items before this item reloads.
                            if (hr.EmployeeId != prevEmployeeId)
                            {
                                if (wart != null)
                                {
                                    kadrowe.ZapiszZmiany();
                                    foreach (var d in data.Where(c => c.EmployeeId == prevEmployeeId && c.ParentComponentName == "" && c.ComponentName == elemName))
                                    {
                                        d.Status = true;
                                    }
                                }
                            }
                            // The employee is fetched for every item, even when it is the same
                            // employee as the previous item.
                            pracownicy.UstawWarunki("IdPracownika=" + hr.EmployeeId);
                            prac = pracownicy[0];

                            kadrowe = prac.DaneKadrowe;
                            kadrowe.EdycjaDanychWZamknietymOkresie = true;
                            kadrowe.WyczyscKolekcje();
                            // The window is limited to the item's own start and finish, so only
                            // overlapping records are loaded.
                            kadrowe.DataObowiazywania(hr.Start, hr.Finish);
                            kadrowe.DodajElement(hr.ComponentName);
                            // When records were loaded, only value 0 of record 0 is removed, even
                            // if more overlap the window. The new value then takes its place.
                            if (kadrowe[0] != 0)
                            {
                                kadrowe.UsunWartoscKadrowa(0, 0, 0);
                            }
                            // OperationType 0 adds a value to the last record and 1 adds a new
                            // record; any other code adds nothing.
                            if (hr.OperationType == 0)
                            {
                                wart = kadrowe.DodajWartoscKadrowa(0, kadrowe[0] - 1, hr.Start, hr.Finish);
                            }
                            if (hr.OperationType == 1)
                            {
                                wart = kadrowe.DodajDanaKadrowa(0, hr.Start, hr.Finish);
                            }

                            mxKD.IMxKdWartoscKadrowaSlownik wartDict = wart as mxKD.IMxKdWartoscKadrowaSlownik;

                            // A dictionary value with text is set by stepping NumerWartosc through
                            // the entries until the text matches.
                            if (wartDict != null && !string.IsNullOrEmpty(hr.Value))
                            {
                                bool found = false;

                                MxKdSlownik slownik = wartDict.Slownik;

                                for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                {
                                    wartDict.NumerWartosc = dict;

                                    if (wartDict.Wartosc == hr.Value)
                                    {
                                        found = true;
                                        break;
                                    }
                                }

                                // When no entry matches, the text is added to the dictionary
                                // first, and only on success is NumerWartosc set to 999999. No
                                // save is made before the pause.
                                if (!found)
                                {
                                    if (AddDictionaryElement(hr.Value, slownik.IdSlownika))
                                    {
                                        wartDict.NumerWartosc = 999999;
                                        // After the 30-second pause, the first value in the window
                                        // is removed and added again from the reloaded data, and
                                        // the search repeats.
                                        System.Threading.Thread.Sleep(30000);

                                        kadrowe = prac.DaneKadrowe;
                                        kadrowe.EdycjaDanychWZamknietymOkresie = true;
                                        kadrowe.WyczyscKolekcje();
                                        kadrowe.DataObowiazywania(hr.Start, hr.Finish);
                                        kadrowe.DodajElement(hr.ComponentName);
                                        if (kadrowe[0] != 0)
                                        {
                                            kadrowe.UsunWartoscKadrowa(0, 0, 0);
                                        }
                                        if (hr.OperationType == 0)
                                        {
                                            wart = kadrowe.DodajWartoscKadrowa(0, kadrowe[0] - 1, hr.Start, hr.Finish);
                                        }
                                        if (hr.OperationType == 1)
                                        {
                                            wart = kadrowe.DodajDanaKadrowa(0, hr.Start, hr.Finish);
                                        }
                                        // The repeated search runs over the slownik read before
                                        // the reload.
                                        wartDict = wart as IMxKdWartoscKadrowaSlownik;

                                        for (int dict = 0; dict < slownik.LiczbaPozycji; dict++)
                                        {
                                            wartDict.NumerWartosc = dict;
                                            if (wartDict.Wartosc == hr.Value)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                wart.Wartosc = hr.Value;
                                //Brak pustego zapisz spowodowywał błedy
                                kadrowe.ZapiszZmiany();
                                
                            }

                            // Recorded for the employee-change test on the next item.
                            prevEmployeeId = hr.EmployeeId;

                            // After the last item of the batch, the changes are saved and the
                            // employee's items marked.
                            if (wart != null)
                            {
                                if (currRecord + 1 == data.Count)
                                {
                                    kadrowe.ZapiszZmiany();
                                    foreach (var d in data.Where(c => c.EmployeeId == prevEmployeeId && c.ParentComponentName == "" && c.ComponentName == elemName))
                                    {
                                        d.Status = true;
                                    }
                                }
                            }

                            currRecord++;
                        }
                    }
                }

                return hrDataCollection;
            }
            catch (Exception e)
            {
                // Any exception from any item ends both loops. It is logged with the employee of
                // the current group, and the list is returned with Status as set so far.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + " Pracownik: " + employeeErr);
                return hrDataCollection;
            }
        }
        #endregion
        /// <summary>
        /// Dodaje element do słownika o wskazanym id
        /// </summary>
        /// <param name="elemName"></param>
        /// <param name="dictionaryId"></param>
        /// <returns></returns>
        private bool AddDictionaryElement(string elemName, int dictionaryId)
        {
            // Looks up the dictionary by id and creates a new element in it, with elemName as both
            // title and shortcut, marked active. Returns true only when SaveElement passes the
            // check.
            CResult result = new CResult("AddElemDict");

            IElement element = null;
            IDict dict1;

            bool operationSucceeded = false;

            // dict1 comes from the out parameter and supplies the identifier passed to NewElement.
            result.Check(FDicts.GetDict(new CIdentifier(dictionaryId, Guid.Empty), out dict1));
            IIdentifier iden = dict1.Id;

            if (!(bool)result.Check(FElements.NewElement(iden, out element)))
            {
                operationSucceeded = false;
            }
            element.Id = new CIdentifier(new Guid());

            // Title and shortcut are both the text received, so later lookups by shortcut and by
            // value text use the same string.
            element.Title = elemName;
            element.Shortcut = elemName;
            element.Active = true;

            if ((bool)result.Check(FElements.SaveElement(element)))
            {
                operationSucceeded = true;
            }
            return operationSucceeded;
        }

        #endregion

        #region Zapisywanie danych o zdarzeniach

        /// <summary>
        /// Metoda zapisuje zdarzenia kadrowe do bazy KIP-a.
        /// </summary>
        /// <param name="HREventCollection">
        /// Lista ze zdarzeniami kadrowymi.
        /// </param>
        /// <returns>
        /// Metoda zwraca obiekt klasy HREvent z dostarczanej listy.
        /// Dodatkowo do obiektu zostaje przypisany status dodania
        /// i inne wymagane wartości (np. GUID).
        /// </returns>
        public List<HREvent> SaveHREventsCollection(List<HREvent> HREventCollection)
        {
            // Adds each event to its employee and stores the new event's Guid on the item. Status
            // is set only when the Guid is non-empty. Each item gets up to five attempts, each in
            // its own COM scope. Error is cleared at the start of each attempt and keeps the last
            // failure's message and stack trace.
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }
                // Maximum number of attempts per item.
                int numTrials = 5;

                foreach (var item in HREventCollection)
                {
                    int trial = 0;
                    bool correct = false;

                    // Ends after the first attempt that raises no exception, or after five
                    // failures.
                    while (trial < numTrials && !correct)
                    {
                        item.Error = "";
                        try
                        {
                            using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                            {
                                // correct is set before the work, so any exception later in the
                                // block still counts as a failed attempt through the catch. An
                                // attempt without exceptions ends the loop.
                                correct = true;
                                MxKdPracownik prac = null;
                                MxKdDefinicjaZdarzenia defZdarzenia = null;
                                MxKdZdarzenie zdarzenie = null;

                                MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;
                                MxKdDefinicjeZdarzen defZd = kdFAppObjectScope.KDFirm.DefinicjeZdarzen;

                                // Reset on each attempt, so a failed later attempt does not keep a
                                // success from an earlier one.
                                item.Status = false;

                                // The employee filter leaves that employee at index 0.
                                pracownicy.UstawWarunki($"IdPracownika={item.EmployeeId}");
                                prac = pracownicy[0];

                                // The definition is looked up by name, with single quotes doubled.
                                defZd.UstawWarunki("Nazwa = '" + item.EventName?.Replace("'", "''") + "'");
                                defZdarzenia = defZd[0];

                                // EventType 0 creates a day-based event through the collection's
                                // indexer. 1 creates an hourly event and then sets its times
                                // again. Any other type leaves Status false and Guid unchanged.
                                if (item.EventType == 0)
                                {
                                    // Start and Finish are Unix time in milliseconds, converted to
                                    // the server's local time. For example, 86400000 is one day
                                    // after the Unix epoch.
                                    zdarzenie = prac.Zdarzenia[defZdarzenia, DateTimeOffset.FromUnixTimeMilliseconds(item.Start).LocalDateTime, DateTimeOffset.FromUnixTimeMilliseconds(item.Finish).LocalDateTime, 0];
                                    item.Guid = zdarzenie.Guid;
                                    if (item.Guid != Guid.Empty)
                                    {
                                        item.Status = true;
                                    }
                                }

                                if (item.EventType == 1)
                                {
                                    // The hourly event receives the same start and finish through
                                    // CzasOd and CzasDo right after creation.
                                    zdarzenie = prac.Zdarzenia.get_NoweZdarzenieGodz(defZdarzenia, DateTimeOffset.FromUnixTimeMilliseconds(item.Start).LocalDateTime, DateTimeOffset.FromUnixTimeMilliseconds(item.Finish).LocalDateTime, 0);
                                    zdarzenie.CzasOd = DateTimeOffset.FromUnixTimeMilliseconds(item.Start).LocalDateTime;
                                    zdarzenie.CzasDo = DateTimeOffset.FromUnixTimeMilliseconds(item.Finish).LocalDateTime;
                                    item.Guid = zdarzenie.Guid;
                                    if (item.Guid != Guid.Empty)
                                    {
                                        item.Status = true;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure counts as one attempt and stores the message with its
                            // stack trace.
                            item.Error = e.Message + Environment.NewLine + e.StackTrace;
                            trial += 1;
                        }
                    }
                }

                return HREventCollection;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Metoda usuwa dane z bazy KIP-a na podstawie zdarzeń
        /// z ePracownika.
        /// </summary>
        /// <param name="HREventCollection">
        /// Lista z danymi do usunięcia.
        /// Musi posiadać odpowiednio ustawione i przygotowane w ePracowniku dane,
        /// tj. jako identytyfikator usuwanego wpisu musi zostać przekazany GUID
        /// zdarzenia z KIP-a.
        /// </param>
        /// <returns>
        /// Lista z usuniętymi danymi.
        /// Każdy z usuniętych wpisów ma ustawioną właściwość Status na true.
        /// GUIDy musza być rozpoznane w metodach wywołujących tę metodę.
        /// </returns>
        public List<HREventDelete> DeleteHREventsCollection(string connectionstring, List<HREventDelete> HREventCollection)
        {
            // Deletes each item's event. The Guid is mapped to a numeric event id by SQL, the
            // employee's events are filtered by that id, and the first match is deleted. Status is
            // true only for items whose event was deleted. Any exception stops the loop, and the
            // list is returned with Status as set so far, without logging.
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }
                // One COM scope serves all items.
                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                {
                    MxKdPracownik prac = null;
                    MxKdZdarzenia pracEvents = null;

                    MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;
                    MxKdDefinicjeZdarzen defZd = kdFAppObjectScope.KDFirm.DefinicjeZdarzen;

                    foreach (var item in HREventCollection)
                    {
                        // Reset for each item before the lookup.
                        item.Status = false;
                        pracownicy.UstawWarunki($"IdPracownika={item.EmployeeId}");
                        prac = pracownicy[0];
                        pracEvents = prac.Zdarzenia;
                        // GetEventId runs a separate SQL query for each item and gives 0 when the
                        // Guid is not found.
                        pracEvents.UstawWarunki($"IdZdarzenia=" + GetEventId(connectionstring, item.Guid));
                        // A period from 1800 to 2199 lets the filter find the event whatever its
                        // dates.
                        pracEvents.UstawOkres(new DateTime(1800, 01, 01), new DateTime(2199, 12, 31));

                        // Only an event that passed the filter is deleted, and only then is Status
                        // set.
                        if (pracEvents.LiczbaZdarzen > 0)
                        {
                            // Index 0 is passed by reference, meaning the first event left after
                            // filtering.
                            object par = 0;
                            pracEvents.UsunZdarzenie(ref par);
                            item.Status = true;
                        }
                    }
                }
                return HREventCollection;
            }
            catch (Exception)
            {
                return HREventCollection;
            }
        }

        /// <summary>
        /// Reads IdZdarzenia for the Guid, which is passed in its string form. Returns 0 when no
        /// row matches, and the first row's id when several do.
        /// </summary>
        public int GetEventId(string kipConnectionString, Guid eventGuid)
        {
            int res = 0;

            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string sql = "SELECT IdZdarzenia FROM KD.VV_ZDARZENIA WHERE GuidZdarzenia = @eventGuid";

                SqlCommand command = new SqlCommand(sql, con);
                command.Parameters.AddWithValue("eventGuid", eventGuid.ToString());
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        res = reader.GetInt32(0);
                    }
                }
            }

            return res;
        }

        #endregion

        #region RABAT UCP
        /// <summary>
        /// Metoda pobiera jednostrony rabat UCP wprowadzony w SandBox-ie do ePracownika. 
        /// </summary>
        /// <param name="componentIds">
        /// Lista ze składnikami, musi zawierać Id składnika rabatu UCP,
        /// oraz wszystkich składników bazowych dla tego rabatu
        /// </param>
        /// <param name="employeeIds">
        /// Lista ID pracowników
        /// </param>
        /// <param name="lastSynchronizationTime">
        /// Data ostatniej synchronizacji
        /// </param>
        /// <param name="kipConnectionString">
        /// String bazy Symfonii
        /// </param>
        /// <returns></returns>
        public List<HRComponentValues> GetUCPValues(List<int> componentIds, List<int> employeeIds, DateTime? lastSynchronizationTime, string kipConnectionString)
        {
            // Reads UCP discount values through GetHRDataUcpForEmployee, in the same three paths
            // as GetHRComponentValues. Only the full scan is limited to active employees; explicit
            // ids and the incremental path are not filtered by activity. Errors are not caught per
            // item, so any exception leaves the method.
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }
                // One timestamp shared by every entry returned.
                DateTime currentSynchronizationTime = DateTime.Now;
                List<HRComponentValues> HRComponentValuesCollection = new List<HRComponentValues>();

                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0))) 
                {
                    // Active employees are read once, inside the scope.
                    List<int> validEmployeesId = CommonRepository.GetActiveEmployees(kipConnectionString);

                    // A null or minimum sync time means a full read; otherwise only changed pairs
                    // are read.
                    if (lastSynchronizationTime == null || lastSynchronizationTime == DateTime.MinValue)
                    {
                        MxKdElementy KDElementy = kdFAppObjectScope.KDFirm.Elementy;
                        MxKdPracownicy KDPracownicy = kdFAppObjectScope.KDFirm.Pracownicy;

                        if (employeeIds == null || employeeIds.Count == 0)
                        {
                            for (int j = 0; j < kdFAppObjectScope.KDFirm.Pracownicy.LiczbaPracownikow; j++)
                            {
                                //j jest poprawnym iteratorem pracowników
                                MxKdPracownik prac = kdFAppObjectScope.KDFirm.Pracownicy[j];

                                // The activity test sits inside the component loop, so it runs
                                // once per component.
                                for (int i = 0; i < componentIds.Count; i++)
                                {
                                    KDElementy.UstawWarunki("IdElementu=" + componentIds[i]);
                                    if (validEmployeesId.Contains(prac.IdPracownika))
                                    {
                                        HRComponentValuesCollection.AddRange(GetHRDataUcpForEmployee(prac, KDElementy[0], kipConnectionString, currentSynchronizationTime));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Explicit ids are used as given, without an activity or existence
                            // check.
                            foreach (int empId in employeeIds)
                            {
                                KDPracownicy.UstawWarunki("IdPracownika=" + empId);
                                MxKdPracownik prac = KDPracownicy[0];
                                for (int i = 0; i < componentIds.Count; i++)
                                {
                                    KDElementy.UstawWarunki("IdElementu=" + componentIds[i]);
                                    HRComponentValuesCollection.AddRange(GetHRDataUcpForEmployee(prac, KDElementy[0], kipConnectionString, currentSynchronizationTime));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Changed pairs come from the same helper as the incremental path of
                        // GetHRComponentValues.
                        Dictionary<int, List<int>> modifiedHRComponent = GetModifiedHRComponent(componentIds, lastSynchronizationTime, kipConnectionString);

                        MxKdElementy KDElementy = kdFAppObjectScope.KDFirm.Elementy;
                        MxKdPracownicy KDPracownicy = kdFAppObjectScope.KDFirm.Pracownicy;

                        foreach (var modHRComponent in modifiedHRComponent)
                        {
                            KDPracownicy.UstawWarunki("IdPracownika=" + modHRComponent.Key);
                            MxKdPracownik prac = KDPracownicy[0];

                            // The element filter is set for each changed definition, leaving that
                            // element at index 0.
                            foreach (int componentId in modHRComponent.Value)
                            {
                                KDElementy.UstawWarunki("IdElementu=" + componentId);
                                HRComponentValuesCollection.AddRange(GetHRDataUcpForEmployee(prac, KDElementy[0], kipConnectionString, currentSynchronizationTime));
                            }
                        }
                    }

                    return HRComponentValuesCollection;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda pobiera dla pracownika składniki do systemu. Wykonuje to na podstawie listy ID.
        /// </summary>
        /// <param name="prac">
        /// Pracownik z systemu, dla którego mają zostać pobrane dane.
        /// </param>
        /// <param name="element">
        /// Składnik kadrowy do pobrania.
        /// </param>
        /// <returns></returns>
        private List<HRComponentValues> GetHRDataUcpForEmployee(IMxKdPracownik prac, IMxKdElement element, string kipConnectionString, DateTime lastSynchronizationTime)
        {
            // Reads the UCP element's grouped values for one employee. The first grouped value
            // seen sets totalSize to its part count. Values with that count are emitted with the
            // element's own part ids, and model is replaced for each of them. Values with another
            // count are appended with HRMainComponentId 13575 and part ids taken by position from
            // ids, and an entry is added after the part at position ids.Count - 1.
            List<HRComponent2EmployeeModel> model = new List<HRComponent2EmployeeModel>();
            List<HRComponentValues> result = new List<HRComponentValues>();
            IMxKdDaneKadrowe kadrowe = prac.DaneKadrowe;

            // Stays 0 until the first grouped value sets it, and is then fixed for the rest of the
            // call.
            int totalSize = 0;

            // Part ids in nr_parametru order. Position wzg maps to ids[wzg], so ids must have at
            // least as many entries as any value of the second shape has parts.
            List<int> ids = GetSettlementsUcpElements(kipConnectionString);    //zwraca id pola z których brany jest rabat

            // Elements of the grouped-attribute kind are not read, leaving both lists empty.
            if (element.Typ != MxKdTypElementu.MxKdAtrybutKadrowyZgrupowany)
            {
                kadrowe.WyczyscKolekcje();
                // The window runs from 1 January 2000 to today, so values starting after today are
                // not read.
                kadrowe.DataObowiazywania(new DateTime(2000, 01, 01), DateTime.Today);
                kadrowe.DodajElement(element.Nazwa);
                // With more than one record, every value of every record is read with its indexes.
                // Otherwise only record 0 is read, with indexes "0".
                if (kadrowe[0] > 1)
                {
                    for (int vi = 0; vi < kadrowe[0]; vi++)
                    {
                        for (int j = 0; j < kadrowe.get_LiczbaWartosci(0, vi); j++)
                        {
                            var wartKadr = kadrowe.get_WartoscKadrowa(0, vi, j);

                            //sprawdzam czy jest zgrupowany - bo interesuje mnie rabat
                            if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscZgrupowana)
                            {
                                mxKD.IMxKdWartoscKadrowaZgrupowana r = wartKadr as mxKD.IMxKdWartoscKadrowaZgrupowana;

                                // The first grouped value, in reading order, decides which part
                                // count counts as the first shape.
                                if (totalSize == 0)
                                    totalSize = r.LiczbaElementow;

                                if (r.LiczbaElementow == totalSize)
                                {
                                    // A fresh list for each value of the first shape, so earlier
                                    // values of that shape are dropped from model.
                                    model = new List<HRComponent2EmployeeModel>();

                                    for (int wzg = 0; wzg < r.LiczbaElementow; wzg++)
                                    {
                                        string component = null;

                                        // A part whose value cannot be read becomes an empty
                                        // string instead of stopping the read.
                                        try
                                        {
                                            component = r.get_Wartosc(wzg).Wartosc.ToString();
                                        }
                                        catch
                                        {
                                            component = "";
                                        }

                                        // The first shape keeps the element's own ids and dates
                                        // from the grouped value, without the end-date adjustment
                                        // used in GetHRDataForEmployee.
                                        model.Add(new HRComponent2EmployeeModel
                                        {
                                            EmployeeId = prac.IdPracownika,    //id pracownika
                                            HRMainComponentId = element.IdElementu,  //składnik kadrowy UCP
                                            HRComponentId = r[wzg].IdElementu,  //elementy składnika UCP
                                            Value = component,  //właściwa wartość
                                            DataIndex = vi.ToString(),
                                            ValueIndex = j.ToString(),
                                            Startdate = r.DataObowiazywaniaOd,
                                            FinishDate = r.DataObowiazywaniaDo
                                        });
                                    }
                                }
                                else
                                {
                                    
                                    // Values of another part count are appended to the current
                                    // model, after any rows of the first shape already in it.
                                    for (int wzg = 0; wzg < r.LiczbaElementow; wzg++)
                                    {
                                        string component = null;

                                        try
                                        {
                                            component = r.get_Wartosc(wzg).Wartosc.ToString();
                                        }
                                        catch
                                        {
                                            component = "";
                                        }

                                        model.Add(new HRComponent2EmployeeModel
                                        {
                                            EmployeeId = prac.IdPracownika,    //id pracownika
                                            HRMainComponentId = 13575,  //składnik kadrowy UCP
                                            HRComponentId = ids[wzg],     //elementy składnika UCP
                                            Value = component,                             //właściwa wartość
                                            DataIndex = vi.ToString(),
                                            ValueIndex = j.ToString(),
                                            Startdate = r.DataObowiazywaniaOd,
                                            FinishDate = r.DataObowiazywaniaDo
                                        });

                                        // An entry is added once the part at the last position of
                                        // ids is written. It holds model itself, so rows appended
                                        // to that list later also appear in entries already added.
                                        if (ids.Count == wzg+1)
                                            result.Add(new HRComponentValues { LastSynchronizationTime = lastSynchronizationTime, Values = model });
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Single-record path: same two shapes, with DataIndex and ValueIndex "0".
                    for (int j = 0; j < kadrowe.get_LiczbaWartosci(0, 0); j++)
                    {
                        var wartKadr = kadrowe.get_WartoscKadrowa(0, 0, j);

                        if (wartKadr.TypWartosci == MxKdTypWartosciKadrowej.MxKdWartoscZgrupowana)
                        {
                            mxKD.IMxKdWartoscKadrowaZgrupowana r = wartKadr as mxKD.IMxKdWartoscKadrowaZgrupowana;

                            if (totalSize == 0)
                                totalSize = r.LiczbaElementow;

                            // A count equal to totalSize starts a fresh model; other counts
                            // append.
                            if (r.LiczbaElementow == totalSize)
                            {
                                model = new List<HRComponent2EmployeeModel>();

                                for (int wzg = 0; wzg < r.LiczbaElementow; wzg++)
                                {
                                    string component = null;

                                    try
                                    {
                                        component = r.get_Wartosc(wzg).Wartosc.ToString();
                                    }
                                    catch
                                    {
                                        component = "";
                                    }

                                    model.Add(new HRComponent2EmployeeModel
                                    {
                                        EmployeeId = prac.IdPracownika,    //id pracownika
                                        HRMainComponentId = element.IdElementu,  //składnik kadrowy UCP
                                        HRComponentId = r[wzg].IdElementu,  //elementy składnika UCP
                                        Value = component,  //właściwa wartość
                                        DataIndex = "0",
                                        ValueIndex = "0",
                                        Startdate = r.DataObowiazywaniaOd,
                                        FinishDate = r.DataObowiazywaniaDo
                                    });
                                }
                            }
                            else
                            {
                                for (int wzg = 0; wzg < r.LiczbaElementow; wzg++)
                                {
                                    string component = null;

                                    try
                                    {
                                        component = r.get_Wartosc(wzg).Wartosc.ToString();
                                    }
                                    catch
                                    {
                                        component = "";
                                    }

                                    model.Add(new HRComponent2EmployeeModel
                                    {
                                        EmployeeId = prac.IdPracownika,    //id pracownika
                                        HRMainComponentId = 13575,  //składnik kadrowy UCP
                                        HRComponentId = ids[wzg],     //elementy składnika UCP
                                        Value = component,                             //właściwa wartość
                                        DataIndex = "0",
                                        ValueIndex = "0",
                                        Startdate = r.DataObowiazywaniaOd,
                                        FinishDate = r.DataObowiazywaniaDo
                                    });

                                    // The same position test adds an entry that shares the current
                                    // model list.
                                    if (ids.Count == wzg + 1)
                                        result.Add(new HRComponentValues { LastSynchronizationTime = lastSynchronizationTime, Values = model });
                                }
                            }
                        }
                    }
                }
            }

            // Values of the first shape only: the last one is kept, as above.
            if (result.Count == 0 && model.Count > 0) result.Add(new HRComponentValues { LastSynchronizationTime = lastSynchronizationTime, Values = model });

            // Can return several entries that share one model list, or none when nothing grouped
            // was read.
            return result;
        }

        /// <summary>
        /// Metoda pobiera ID składników UCP
        /// </summary>
        /// <returns></returns>
        private List<int> GetSettlementsUcpElements(string kipConnectionString)
        {
            // Reads parameter ids of formula type 1 for component 13575, ordered by nr_parametru;
            // that order fixes which id each part position gets.
            List<int> result = new List<int>();
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string sql = @"SELECT id_parametru
                  FROM [KD].[PARAM_FORM] where id_skladnika = 13575 and typ_formuly = 1
                  ORDER BY nr_parametru";

                SqlCommand command = new SqlCommand(sql, con);
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(reader.GetInt32(0));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Metoda zapisuje wprowadzony w ePracowniku jednostronny rabat do systemu będącego poza aplikacją.
        /// </summary>
        /// <param name="settlements">
        /// Lista wprowadzonych rabatów, musi zawierać ID składnika kadrowego
        /// odpowiedzialnego za wprowadzanie rabatu.
        /// </param>
        /// <returns></returns>
        public List<HRUcpSettlement> SaveHRUcpSettlementsCollection(List<HRUcpSettlement> settlements)
        {
            // Writes each settlement as a new value of record 3 of "Umowa zlecenia", with part 0
            // set to 1000 and both dates set to the settlement date, saving after each item. The
            // returned list is created here and no item is added to it.
            List<HRUcpSettlement> HRUcpSettlementCollection = new List<HRUcpSettlement>();
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }

                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                {
                    MxKdPracownik prac = null;
                    IMxKdDaneKadrowe kadrowe = null;
                    IMxKdWartoscKadrowaZgrupowana wartZgr = null;

                    MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;

                    foreach (var s in settlements)
                    {
                        pracownicy.UstawWarunki($"IdPracownika={s.EmployeeId}");
                        prac = pracownicy[0];

                        // Each item fetches its employee's data set again and loads the element
                        // over the full date range.
                        kadrowe = prac.DaneKadrowe;
                        kadrowe.WyczyscKolekcje();
                        kadrowe.DataObowiazywania(DateTime.MinValue, DateTime.MaxValue);
                        kadrowe.DodajElement("Umowa zlecenia");
                        // Reads value 0 of record 3, so the element must have at least four
                        // records for the employee.
                        IMxKdWartoscKadrowaZgrupowana currentZgr = kadrowe.get_WartoscKadrowa(0, 3, 0) as IMxKdWartoscKadrowaZgrupowana;
                        var dt1 = currentZgr.DataObowiazywaniaOd;
                        var dt2 = currentZgr.DataObowiazywaniaDo;
                        // The value is added with fixed dates, which are overwritten with the
                        // settlement date below before saving.
                        wartZgr = kadrowe.DodajWartoscKadrowa(0, 3, new DateTime(2019, 7, 31), new DateTime(2017, 7, 31)) as IMxKdWartoscKadrowaZgrupowana;
                        dt1 = currentZgr.DataObowiazywaniaOd;
                        dt2 = currentZgr.DataObowiazywaniaDo;
                        wartZgr.get_Wartosc(0).Wartosc = 1000;
                        wartZgr.DataObowiazywaniaOd = s.SettlementDate;
                        wartZgr.DataObowiazywaniaDo = s.SettlementDate;

                        // Saved once per settlement, so each one is stored before the next
                        // employee is selected.
                        kadrowe.ZapiszZmiany();
                    }
                }
                return HRUcpSettlementCollection;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Metoda zapisuje wprowadzony w ePracowniku jednostronny rabat do systemu będącego poza aplikacją.
        /// </summary>
        /// <param name="settlements">
        /// Lista wprowadzonych rabatów, musi zawierać ID składnika kadrowego
        /// odpowiedzialnego za wprowadzanie rabatu.
        /// </param>
        /// <returns></returns>
        public List<HRUcpSettlement> SaveHRUcpSettlementsCollectionByXML(List<HRUcpSettlement> settlements, string kipConnectionString)
        {
            // Imports settlements through one generated XML file per employee. TotalPayment of
            // every item is first replaced by its employee's sum. For the first item of an
            // employee, the file is built, imported into the firm and moved to Backup, and the id
            // of the newest matching settlement row is read back. Later items of the same employee
            // get that id without another import. Returns the input items in their original order.
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }

                List<HRUcpSettlement> HRUcpSettlementCollection = new List<HRUcpSettlement>();

                // Employee id mapped to the imported settlement id, so each employee is imported
                // only once.
                Dictionary<int, int> ucpEmployeeDictionary = new Dictionary<int, int>();
                List<HRData> HRDataCollection = new List<HRData>();

                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                {
                    foreach (var s in settlements)
                    {
                        //Data dla kwoty
                        HRData hrAmount = new HRData();
                        // Each settlement gives four HRData rows in DataIndex order 0 to 3, all
                        // dated on the settlement date with OperationType 1.
                        hrAmount.ParentComponentName = "Obiekty UCP";
                        hrAmount.OperationType = 1;
                        hrAmount.DataIndex = 0;
                        hrAmount.EmployeeId = s.EmployeeId;
                        hrAmount.Start = s.SettlementDate;
                        hrAmount.Finish = s.SettlementDate;
                        hrAmount.Value = s.TotalPayment.ToString();
                        hrAmount.Status = false;
                        HRDataCollection.Add(hrAmount);

                        //Data dla daty UCP
                        HRData hrSetDate = new HRData();
                        hrSetDate.ParentComponentName = "Obiekty UCP";
                        hrSetDate.OperationType = 1;
                        hrSetDate.DataIndex = 1;
                        hrSetDate.EmployeeId = s.EmployeeId;
                        hrSetDate.Start = s.SettlementDate;
                        hrSetDate.Finish = s.SettlementDate;
                        hrSetDate.Value = "";
                        hrSetDate.Status = false;
                        HRDataCollection.Add(hrSetDate);

                        //Data dla platnika
                        HRData hrPayer = new HRData();
                        hrPayer.ParentComponentName = "Obiekty UCP";
                        hrPayer.OperationType = 1;
                        hrPayer.DataIndex = 2;
                        hrPayer.EmployeeId = s.EmployeeId;
                        hrPayer.Start = s.SettlementDate;
                        hrPayer.Finish = s.SettlementDate;
                        hrPayer.Value = "Firma Przykładowa";
                        hrPayer.Status = false;
                        HRDataCollection.Add(hrPayer);

                        //Data dla numeru dokumentu
                        HRData hrDocNum = new HRData();
                        hrDocNum.ParentComponentName = "Obiekty UCP";
                        hrDocNum.OperationType = 1;
                        hrDocNum.DataIndex = 3;
                        hrDocNum.EmployeeId = s.EmployeeId;
                        hrDocNum.Start = s.SettlementDate;
                        hrDocNum.Finish = s.SettlementDate;
                        hrDocNum.Value = s.OrderNumber;
                        hrDocNum.Status = false;
                        HRDataCollection.Add(hrDocNum);
                    }

                    // Sums TotalPayment per employee. Payments of 100 and 250 for one employee
                    // both become 350, so the single import carries the total.
                    var totals = settlements.GroupBy(e => e.EmployeeId).ToDictionary(g => g.Key, g => g.Sum(e => e.TotalPayment));
                    foreach(var item in settlements)
                    {
                        item.TotalPayment = totals[item.EmployeeId];
                    }

                    foreach(var s in settlements)
                    {
                        //Przetworzenie każdego pracownika pojedynczo
                        //Patrzymy czy pracownik istnieje w słowniku blokującym
                        if (!ucpEmployeeDictionary.ContainsKey(s.EmployeeId))
                        {
                            //nie znaleziono w słowniku
                            //Generuję plik XML
                            string backupFolder = null;
                            // The helper also returns the Backup folder through its out parameter.
                            // Import, id lookup and the move to Backup follow, in that order.
                            string filePath = SaveUcpSettlementXML(s, kipConnectionString, out backupFolder);
                            //Importuję plik XML
                            kdFAppObjectScope.KDApp.WybranaFirma.ImportDanychKadrowychZPliku(filePath, true);
                            //Ustawiam odpowiednie dane 
                            s.SettlementIdErp = GetLastSettlementId(s.EmployeeId, s.SettlementDate, kipConnectionString);
                            // The file is moved only after the id lookup, keeping its name in
                            // Backup.
                            File.Move(filePath, $@"{backupFolder}\{Path.GetFileName(filePath)}");
                            //DODAJĘ w wynikowej liście
                            HRUcpSettlementCollection.Add(s);
                            //Do słownika dodaję - że już zrobiłem pracownika
                            ucpEmployeeDictionary.Add(s.EmployeeId, s.SettlementIdErp);
                        }
                        else
                        {
                            //Sprawdzam - czy był w słowniku i ustawiam właściwe oraz dodaję do wynikowej listy
                            s.SettlementIdErp = ucpEmployeeDictionary[s.EmployeeId];
                            // Repeat employees reuse the id stored for their first import.
                            HRUcpSettlementCollection.Add(s);
                        }
                    }
                }

                return HRUcpSettlementCollection;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Funkcja pomocnicza zwracająca guid umowy zlecenia
        /// </summary>
        /// <param name="EmployeeId"></param>
        /// <param name="kipConnectionString"></param>
        /// <returns></returns>
        private string GetAgreementGuid(int EmployeeId, string kipConnectionString)
        {
            // Returns, as text without braces, the Guid of the employee's "Umowa zlecenia" row
            // that ends on the maximum KIP date. Returns an empty string when no row matches. When
            // several rows match, the first row read is used.
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string result = "";
                string sql = @"SELECT guids.guid
                      FROM[KD].[HRV_ROWS] rows JOIN
                      [KD].[GUIDS] guids on rows.event_id = guids.item AND guids.type = 3 JOIN
                      [KD].[SKLADNIKI] sk ON rows.definition_id = sk.id AND sk.nazwa = 'Umowa zlecenia'
                      where employee_id = @employeeId AND end_date = @maxDate";

                SqlCommand command = new SqlCommand(sql, con);
                command.Parameters.AddWithValue("employeeId", EmployeeId);
                // The maximum KIP date is passed as a parameter and compared for equality with
                // end_date.
                command.Parameters.AddWithValue("maxDate", R2PAPICommon.GetMaxKIPDateValue());
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        result = reader.GetGuid(0).ToString();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Funkcja pomocnicza zwracająca id rozliczenia dla danego pracownika i daty
        /// </summary>
        /// <param name="EmployeeId"></param>
        /// <param name="settlementDate"></param>
        /// <param name="kipConnectionString"></param>
        /// <returns></returns>
        private int GetLastSettlementId(int EmployeeId, DateTime settlementDate, string kipConnectionString)
        {
            // Highest row id among the employee's "Rozliczenie umowy zlecenia" rows that begin and
            // end on the settlement date. MAX yields NULL when no row matches, which leaves 0.
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                int result = 0;

                string sql = @"SELECT MAX(rows.id) as id
                      FROM [KD].[HRV_ROWS] rows JOIN
                      [KD].[SKLADNIKI] sk ON rows.definition_id = sk.id AND sk.nazwa = 'Rozliczenie umowy zlecenia'
                      WHERE rows.employee_id = @employeeId AND rows.begin_date = @beginDate AND rows.end_date = @endDate";

                SqlCommand command = new SqlCommand(sql, con);
                command.Parameters.AddWithValue("employeeId", EmployeeId);
                command.Parameters.AddWithValue("beginDate", settlementDate);
                command.Parameters.AddWithValue("endDate", settlementDate);
                command.CommandTimeout = 120;
                con.Open();

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    // The IsDBNull test covers the single NULL row that MAX returns for an empty
                    // set.
                    if (reader.Read() && !reader.IsDBNull(0))
                    {
                        result = reader.GetInt32(0);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Funkcja pomocnicza zapisująca plik XML i zwracająca jego ścieżkę
        /// </summary>
        /// <param name="settlement">
        /// Dane do rozliczenia
        /// </param>
        private string SaveUcpSettlementXML(HRUcpSettlement settlement, string kipConnectionString,out string backupFolder)
        {
            // Builds an hr-document. Its dictionary section declares the employee calendar and the
            // ids of the component, event and attribute. Its data section holds one transaction on
            // the open agreement and one payment carrying TotalPayment as value id 2. The file is
            // saved under the application's UCP folder and its path returned.
            XmlDocument xmlDoc = new XmlDocument();
            //<?xml version='1.0' encoding='windows-1250' standalone='yes'?>
            XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "windows-1250", "yes");
            xmlDoc.AppendChild(xmldecl);

            //<hr-document date="2019-03-21" user="Konto administratora">
            XmlElement xmlElem = xmlDoc.CreateElement("hr-document");
            XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("date");
            // The document date is today in yyyy-MM-dd, while the transaction and payment use the
            // settlement date.
            xmlAttribute.InnerText = DateTime.Today.ToString("yyyy-MM-dd");
            xmlElem.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlDoc.CreateAttribute("user");
            xmlAttribute.InnerText = "Konto administratora";
            xmlElem.Attributes.Append(xmlAttribute);

            //  <dictionary>
            XmlElement xmlSubElem = xmlDoc.CreateElement("dictionary");

            //    <calendar>
            XmlElement xmlSubSubElem2 = xmlDoc.CreateElement("calendar");
            //      <id>3605</id>
            XmlElement xmlSubSubSubElem1 = xmlDoc.CreateElement("id");
            // The calendar carries the employee id both as child text and as its id attribute, and
            // the data unit refers to the same id.
            xmlSubSubSubElem1.InnerText = settlement.EmployeeId.ToString();
            xmlSubSubElem2.AppendChild(xmlSubSubSubElem1);
            //      <calendar id="3605" type="employee"/>
            xmlAttribute = xmlDoc.CreateAttribute("id");
            xmlAttribute.InnerText = settlement.EmployeeId.ToString();
            xmlSubSubElem2.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlDoc.CreateAttribute("type");
            xmlAttribute.InnerText = "employee";
            xmlSubSubElem2.Attributes.Append(xmlAttribute);
            //    </calendar>
            xmlSubElem.AppendChild(xmlSubSubElem2);

            //    <component>
            xmlSubSubElem2 = xmlDoc.CreateElement("component");
            //      <name>Umowa zlecenia</name>
            xmlSubSubSubElem1 = xmlDoc.CreateElement("name");
            // The component and event are named "Umowa zlecenia", and the attribute "rozliczenie";
            // the ids given to them here are the ones used in the data section.
            xmlSubSubSubElem1.InnerText = "Umowa zlecenia";
            xmlSubSubElem2.AppendChild(xmlSubSubSubElem1);
            //      <component id="1"/>
            xmlAttribute = xmlDoc.CreateAttribute("id");
            xmlAttribute.InnerText = "1";
            xmlSubSubElem2.Attributes.Append(xmlAttribute);
            //    </component>
            xmlSubElem.AppendChild(xmlSubSubElem2);

            //    <event>
            xmlSubSubElem2 = xmlDoc.CreateElement("event");
            //      <name>Umowa zlecenia</name>
            xmlSubSubSubElem1 = xmlDoc.CreateElement("name");
            xmlSubSubSubElem1.InnerText = "Umowa zlecenia";
            xmlSubSubElem2.AppendChild(xmlSubSubSubElem1);
            //      <event id="1"/>
            xmlAttribute = xmlDoc.CreateAttribute("id");
            xmlAttribute.InnerText = "1";
            xmlSubSubElem2.Attributes.Append(xmlAttribute);
            //    </event>
            xmlSubElem.AppendChild(xmlSubSubElem2);

            //    <attribute>
            xmlSubSubElem2 = xmlDoc.CreateElement("attribute");
            //      <name>rozliczenie</name>
            xmlSubSubSubElem1 = xmlDoc.CreateElement("name");
            xmlSubSubSubElem1.InnerText = "rozliczenie";
            xmlSubSubElem2.AppendChild(xmlSubSubSubElem1);
            //      <attribute id="2"/>
            xmlAttribute = xmlDoc.CreateAttribute("id");
            xmlAttribute.InnerText = "2";
            xmlSubSubElem2.Attributes.Append(xmlAttribute);
            //    </attribute>
            xmlSubElem.AppendChild(xmlSubSubElem2);
            //  </dictionary>
            xmlElem.AppendChild(xmlSubElem);

            //  <data>
            XmlElement xmlDataElem = xmlDoc.CreateElement("data");

            //Deklaracje dla werystyfikacji
            XmlElement xmlSubElem1 = null;
            XmlElement xmlSubSubElem1 = null;
            XmlElement xmlSpecSubElem2 = null;
            XmlElement xmlSpecSubElem3 = null;

            //    <unit calendar="3605">
            XmlElement xmlSpecSubElem1 = xmlDoc.CreateElement("unit");
            // The unit's calendar attribute repeats the employee id, tying the data to the
            // calendar declared above.
            xmlAttribute = xmlDoc.CreateAttribute("calendar");
            xmlAttribute.InnerText = settlement.EmployeeId.ToString();
            xmlSpecSubElem1.Attributes.Append(xmlAttribute);
            //      <component id="1">
            xmlSubElem1 = xmlDoc.CreateElement("component");
            //        <history>
            xmlSubSubElem1 = xmlDoc.CreateElement("history");
            //          <transaction begin="2010-01-01" guid="{...}" event="1"/>
            xmlSpecSubElem2 = xmlDoc.CreateElement("transaction");
            xmlAttribute = xmlDoc.CreateAttribute("id");
            xmlAttribute.InnerText = "1";
            // This id attribute goes on the component element, not on the transaction.
            xmlSubElem1.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlDoc.CreateAttribute("begin");
            // The transaction begins on the settlement date and refers to event id 1.
            xmlAttribute.InnerText = settlement.SettlementDate.ToString("yyyy-MM-dd");
            xmlSpecSubElem2.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlDoc.CreateAttribute("guid");
            // The transaction's guid is the open agreement's Guid, wrapped in braces.
            xmlAttribute.InnerText = "{" + GetAgreementGuid(settlement.EmployeeId, kipConnectionString) + "}";
            xmlSpecSubElem2.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlDoc.CreateAttribute("event");
            xmlAttribute.InnerText = "1";
            xmlSpecSubElem2.Attributes.Append(xmlAttribute);
            xmlSubSubElem1.AppendChild(xmlSpecSubElem2);

            //          <payment date="2010-01-01" guid="{...}">
            xmlSubSubSubElem1 = xmlDoc.CreateElement("payment");
            xmlAttribute = xmlDoc.CreateAttribute("date");
            xmlAttribute.InnerText = settlement.SettlementDate.ToString("yyyy-MM-dd");
            xmlSubSubSubElem1.Attributes.Append(xmlAttribute);
            xmlAttribute = xmlDoc.CreateAttribute("guid");
            // Each payment gets a new random Guid, in braces.
            xmlAttribute.InnerText = "{" + Guid.NewGuid().ToString() + "}";
            xmlSubSubSubElem1.Attributes.Append(xmlAttribute);
            //            <value id="2">280000</value>
            xmlSpecSubElem3 = xmlDoc.CreateElement("value");
            // The value text is TotalPayment formatted by ToString in the current culture, after
            // the per-employee sum.
            xmlSpecSubElem3.InnerText = settlement.TotalPayment.ToString();
            xmlSubSubSubElem1.AppendChild(xmlSpecSubElem3);
            xmlAttribute = xmlDoc.CreateAttribute("id");
            xmlAttribute.InnerText = "2";
            xmlSpecSubElem3.Attributes.Append(xmlAttribute);

            //          </payment>
            xmlSubSubElem1.AppendChild(xmlSubSubSubElem1);

            //        </history>
            //      </component>
            xmlSubElem1.AppendChild(xmlSubSubElem1);

            //    </unit>
            //  </data>
            //</hr-document>
            xmlSpecSubElem1.AppendChild(xmlSubElem1);
            xmlDataElem.AppendChild(xmlSpecSubElem1);
            xmlElem.AppendChild(xmlDataElem);
            // The root element is appended after the declaration, giving the document order the
            // import reads.
            xmlDoc.AppendChild(xmlElem);

            // Needs HttpContext.Current, so this runs only inside a web request.
            string rootPath = HttpContext.Current.Server.MapPath("~");
            string ucpPath = rootPath + @"UCP";

            if (!Directory.Exists(ucpPath))
            {
                Directory.CreateDirectory(ucpPath);
                Directory.CreateDirectory(ucpPath + @"\Backup");
            }

            // The caller moves the imported file into this folder.
            backupFolder = ucpPath + @"\Backup";

            // The file name has one-millisecond resolution, so files of one request do not collide in Backup.
            string filePath = ucpPath + @"\" + "UCP_rozliczenia_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".xml";

            // Saved before returning, so the caller can import the file from this path right away.
            xmlDoc.Save(filePath);


            return filePath;
        }
        #endregion
    
        #region WORK TIME

        /// <summary>
        /// Applies three kinds of schedule data per WorkTimeModel, in this order. Periodic patterns
        /// initialize the calendar from a time pattern, starting on the weekday given by the
        /// offset. Day patterns initialize from the first day of the period and save the schedule.
        /// Hour entries replace each day's work hours. Each item gets up to five attempts, each in
        /// a fresh COM scope, with Status and Error set on the item.
        /// </summary>
        public List<WorkTimeModel> SaveWorkTime(List<WorkTimeModel> WorkTimeCollection)
        {
            // JSON of the item being processed, added to the outer log entry.
            string currentEvent = "";
            try
            {
                CResult result = CResult.New("KadryCOM_ReadEmployees");
                if (!(bool)result.Check(FKDFAppCOMServer.CheckFirmOpened()))
                {
                    throw new Exception("Błąd: Firma nie została otwarta.");
                }

                // Maximum number of attempts for each pattern and each hour entry.
                int numTrials = 5;

                foreach (WorkTimeModel WtPattern in WorkTimeCollection)
                {

                    foreach (WorkTimePeriodicPattern p in WtPattern.PeriodicPatterns)
                    {
                        // Serialized before the attempts, so the log names the item even if every
                        // attempt fails.
                        currentEvent = JsonConvert.SerializeObject(p);
                        int trial = 0;
                        bool correct = false;

                        while (trial < numTrials && !correct)
                        {
                            p.Error = "";
                            try
                            {
                                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                                {
                                    // Set before the work, so an exception still leads to a retry
                                    // through the catch, and a clean run ends the loop.
                                    correct = true;
                                    MxKdPracownik prac = null;
                                    MxKdHarmonogramPracy hp = null;
                                    MxKdDzien day = null;
                                    MxKdWzorceCzasu wct = null;

                                    MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;
                                    pracownicy.UstawWarunki($"IdPracownika={p.EmployeeId}");
                                    prac = pracownicy[0];

                                    // Day and schedule are read for the start date; only the
                                    // calendar initialization below changes the data.
                                    day = prac.Kalendarz[p.PatternStartDate];
                                    hp = day.HarmonogramPracy;
                                    wct = kdFAppObjectScope.KDApp.WybranaFirma.WzorceCzasu;
                                    wct.UstawWarunki($"IdWzorcaCzasu={p.PatternId}");

                                    // A pattern id that finds no pattern leaves the calendar
                                    // unchanged, but the item still gets Status true.
                                    if (wct.LiczbaWzorcow > 0)
                                    {
                                        // The start weekday comes from GetWeekDayByOffset; the
                                        // dates and Priority are passed on unchanged.
                                        prac.Kalendarz.InicjalizacjaKalendarza(p.PatternStartDate, p.PatternFinishDate, wct[0], GetWeekDayByOffset(p.Offset), p.Priority);
                                    }

                                    p.Status = true;
                                }
                            }
                            catch (Exception e)
                            {
                                p.Error = e.Message + Environment.NewLine + e.StackTrace;
                                trial += 1;
                            }
                        }
                    }

                    // Day patterns follow the same retry pattern after all periodic patterns of
                    // this model.
                    foreach (WorkTimeDayPattern dp in WtPattern.DayPatterns)
                    {
                        currentEvent = JsonConvert.SerializeObject(dp);
                        int trial = 0;
                        bool correct = false;

                        while (trial < numTrials && !correct)
                        {
                            dp.Error = "";
                            try
                            {
                                using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                                {
                                    correct = true;
                                    MxKdPracownik prac = null;
                                    MxKdHarmonogramPracy hp = null;
                                    MxKdDzien day = null;
                                    MxKdWzorceCzasu wct = null;

                                    MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;
                                    pracownicy.UstawWarunki($"IdPracownika={dp.EmployeeId}");
                                    prac = pracownicy[0];

                                    day = prac.Kalendarz[dp.PatternStartDate];
                                    hp = day.HarmonogramPracy;
                                    wct = kdFAppObjectScope.KDApp.WybranaFirma.WzorceCzasu;
                                    wct.UstawWarunki($"IdWzorcaCzasu={dp.PatternId}");

                                    if (wct.LiczbaWzorcow > 0)
                                    {
                                        // Day patterns always start from the first day of the
                                        // period.
                                        prac.Kalendarz.InicjalizacjaKalendarza(dp.PatternStartDate, dp.PatternFinishDate, wct[0], MxKdDzienTygodnia.MxKdPierwszyDzienOkresu, dp.Priority);
                                        // Saves the schedule of the start day after the
                                        // initialization.
                                        hp.ZapiszZmiany();
                                    }

                                    dp.Status = true;
                                }
                            }
                            catch (Exception e)
                            {
                                dp.Error = e.Message + Environment.NewLine + e.StackTrace;
                                trial += 1;
                            }
                        }
                    }

                    // Hours are grouped by employee and day. The first entry of each group clears
                    // the day's existing work hours, and later entries add to them.
                    var groupedPatterns = WtPattern.Hours.GroupBy(g => new { g.EmployeeId, g.Day }).ToList();

                    foreach (var HoursPatternGroup in groupedPatterns)
                    {
                        currentEvent = JsonConvert.SerializeObject(HoursPatternGroup);
                        // Reset for each group, so every day is cleared once before its first
                        // entry is added.
                        bool first = true;

                        foreach (var hp in HoursPatternGroup)
                        {
                            int trial = 0;
                            bool correct = false;

                            while (trial < numTrials && !correct)
                            {
                                hp.Error = "";
                                try
                                {
                                    using (var kdFAppObjectScope = new KDFAppCOMObjectScope(new TimeSpan(0, 5, 0)))
                                    {
                                        correct = true;
                                        MxKdPracownik prac = null;
                                        MxKdHarmonogramPracy hpPrac = null;
                                        MxKdDzien day = null;
                                        MxKdRodzajeCzasuPracy rct = null;
                                        MxKdWzorceCzasu wct = null;

                                        MxKdPracownicy pracownicy = kdFAppObjectScope.KDApp.WybranaFirma.Pracownicy;
                                        pracownicy.UstawWarunki($"IdPracownika={hp.EmployeeId}");
                                        prac = pracownicy[0];
                                        // The day is read from the employee's calendar for the
                                        // entry's Day.
                                        day = prac.Kalendarz[hp.Day];
                                        hpPrac = day.HarmonogramPracy;

                                        // A non-working day is first given the pattern named
                                        // 'Dzień roboczy 8 godz.' at one priority above its
                                        // current initialization priority. The change is saved,
                                        // and the day and its schedule are read again.
                                        if (!day.JestRoboczy)
                                        {
                                            wct = kdFAppObjectScope.KDApp.WybranaFirma.WzorceCzasu;
                                            wct.UstawWarunki("Nazwa = 'Dzień roboczy 8 godz.'");
                                            day.UsatwWzorzecDznia(wct[0], day.PriorytetInicjalizacji + 1);
                                            hpPrac.ZapiszZmiany();
                                            day = prac.Kalendarz[hp.Day];
                                            hpPrac = day.HarmonogramPracy;
                                        }

                                        // Cleared only on the first entry. After the clear, first
                                        // is false, so a retry of this entry or a later entry does
                                        // not clear again.
                                        if (first)
                                        {
                                            while (hpPrac.IloscPozycji > 0)
                                            {
                                                hpPrac.UsunCzasPracy(0);
                                            }

                                            first = false;
                                        }

                                        rct = kdFAppObjectScope.KDApp.WybranaFirma.RodzajeCzasuPracy;
                                        // Work-time type is looked up by name, with quotes
                                        // doubled, and rct[0] is the match.
                                        rct.UstawWarunki($"Nazwa='{hp.WorkTimeType?.Replace("'", "''")}'");

                                        // Only the day-of-month numbers are compared. An entry
                                        // whose finish falls on another day, such as 22:00 to
                                        // 06:00, is added as ending on the next day.
                                        if (hp.FinishTime.Day == hp.StartTime.Day)
                                        {
                                            hpPrac.DodajCzasPracy(hp.StartTime, hp.FinishTime, rct[0], MxKdGodziny.MxKdZAktualnegoDnia);
                                        }
                                        else
                                        {
                                            hpPrac.DodajCzasPracy(hp.StartTime, hp.FinishTime, rct[0], MxKdGodziny.MxKdZNastepnegoDnia);
                                        }

                                        // Saved after each entry, so each entry's hours are stored
                                        // before the next is processed.
                                        hpPrac.ZapiszZmiany();

                                        hp.Status = true;
                                    }
                                }
                                catch (Exception e)
                                {
                                    hp.Error = e.Message + Environment.NewLine + e.StackTrace;
                                    trial += 1;
                                }
                            }
                        }
                    }
                }

                return WorkTimeCollection;
            }
            catch (Exception e)
            {
                // Failures outside the per-item retries are logged with the current item's JSON,
                // and the list is returned with Status and Error as set so far.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine + "Bieżące zdarzenie: " + currentEvent);
                return WorkTimeCollection;
            }
        }

        /// <summary>
        /// Maps seven fixed offset codes to Monday through Sunday; any other code gives the first
        /// day of the period.
        /// </summary>
        MxKdDzienTygodnia GetWeekDayByOffset(int offset)
        {
            switch (offset)
            {
                case 262:
                    return MxKdDzienTygodnia.MxKdPoniedzialek;
                case 517:
                    return MxKdDzienTygodnia.MxKdWtorek;
                case 772:
                    return MxKdDzienTygodnia.MxKdSroda;
                case 1027:
                    return MxKdDzienTygodnia.MxKdCzwartek;
                case 1282:
                    return MxKdDzienTygodnia.MxKdPiatek;
                case 1537:
                    return MxKdDzienTygodnia.MxKdSobota;
                case 1792:
                    return MxKdDzienTygodnia.MxKdNiedziela;
                default:
                    // Also used when the offset matches none of the listed codes, including 0.
                    return MxKdDzienTygodnia.MxKdPierwszyDzienOkresu;
            }
        }

        #endregion
    }
}
