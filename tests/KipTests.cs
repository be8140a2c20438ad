/*
 * Tests the tasks that read the KIP database on SQL Server, both through HTTP routes and directly
 * through ImportRepository. The direct calls use the connection string from web.config. Conn runs
 * DbHelper.DbUpgradeExecute before handing out that string, so the objects the repository reads
 * are deployed first. Tests that need edge cases add rows or objects with Exec and remove them in
 * a finally block, so later tests see the original data. One test also swaps the static
 * WebAPIConfig.settings and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ePracownik_out.Data;
using ePracownik_out.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ePracownik.Tests
{
    /// <summary>
    /// Zadania czytające bazę systemu kadrowego i handlowego (zastępczy serwer SQL). Trasy za
    /// licencją: odmowa przez HTTP, a samo zadanie przez metodę, którą woła kontroler, z
    /// połączeniem zbudowanym z web.config.
    /// </summary>
    public class KipTests
    {
        /// <summary>
        /// These are request fields for routes that take the database login in the body, and their
        /// property names are what the routes bind. The same properties become query parameters in
        /// HR_components_are_listed_with_the_key, and With uses them as the base of larger bodies.
        /// </summary>
        public static readonly object Sql = new
        {
            Key = Api.Key, Server = "127.0.0.1,14330", InitialCatalog = "KIP", UserMsSql = "ePracownik", PasswordMsSql = "Haslo123!"
        };

        /// <summary>
        /// One repository instance is shared by the direct tests. It is created without arguments,
        /// and each call passes its own connection string.
        /// </summary>
        static readonly ImportRepository repo = new ImportRepository();

        /// <summary>
        /// Runs the upgrade on every call before returning the connection string.
        /// Db_upgrade_deploys_once_and_then_skips shows that a repeated upgrade succeeds, so
        /// calling this before each repository call is allowed.
        /// </summary>
        public static string Conn()
        {
            var conn = ConnectionStringHelper.GetConnectionStringFromWebConfig();
            new DbHelper(conn).DbUpgradeExecute();
            return conn;
        }

        /// <summary>
        /// Merge copies extra's properties into a JObject built from Sql. A scalar property present
        /// in both takes extra's value, so extra can add dates or override a login field.
        /// </summary>
        static object With(object extra) => JObject.FromObject(Sql).Merge2(JObject.FromObject(extra));

        /// <summary>
        /// Runs a raw statement batch on the web.config database, bypassing the repository. It is
        /// used only to set up and undo rows or objects for edge cases.
        /// </summary>
        static void Exec(string sql)
        {
            using (var con = new SqlConnection(ConnectionStringHelper.GetConnectionStringFromWebConfig()))
            {
                con.Open();
                new SqlCommand(sql, con).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each listed route needs the licence file, so without one the host answers 500 and names
        /// ePracownik.lic in the body. POST routes are sent the Sql body and the GET route carries
        /// a key in its query.
        /// </summary>
        [Theory]
        [InlineData("POST", "Import/EmployeesConfiguration")]
        [InlineData("GET", "Import/OrganizationalStructure?key=x")]
        [InlineData("POST", "Import/HREventsDefinitions")]
        [InlineData("POST", "Import/HREventsInstances")]
        [InlineData("POST", "Import/HREventsInstancesInPeriod")]
        [InlineData("POST", "Import/WorkTimeForEmployee")]
        public void Licence_routes_are_refused(string method, string path)
        {
            var (status, body) = Api.Send(method, path, method == "POST" ? Sql : null);
            Assert.Equal(500, status);
            Assert.Contains("ePracownik.lic", body);
        }

        [Fact]
        public void Db_upgrade_deploys_once_and_then_skips()
        {
            // Two upgrades in a row must both succeed, and the users query afterwards must find
            // rows.
            var conn = ConnectionStringHelper.GetConnectionStringFromWebConfig();
            new DbHelper(conn).DbUpgradeExecute();
            new DbHelper(conn).DbUpgradeExecute();
            Assert.NotEmpty(CommonRepository.GetUsersAccordingToTemplates(conn, ""));
            // Wdrożenie przerwane na widoku zostaje powtórzone przy następnym wywołaniu.
            Exec("DROP TABLE KD.ePra_db_version; DROP VIEW dbo.ePra_employee_config_base; CREATE TABLE dbo.ePra_employee_config_base (x int)");
            // With the version table dropped, the upgrade runs again and throws because a table
            // now holds the view's name. After that table is dropped, the next upgrade must
            // complete, so a failed run does not leave the deployment marked as done.
            Assert.ThrowsAny<Exception>(() => new DbHelper(conn).DbUpgradeExecute());
            Exec("DROP TABLE dbo.ePra_employee_config_base");
            new DbHelper(conn).DbUpgradeExecute();
            Assert.NotEmpty(CommonRepository.GetUsersAccordingToTemplates(conn, ""));
        }

        [Fact]
        public void HR_components_are_listed_with_the_key()
        {
            // Every Sql property becomes name=value with the value escaped by
            // Uri.EscapeDataString, so the key and the connection fields all reach the GET route
            // as parameters.
            var list = (JArray)Api.Ok("GET", "Import/HRComponents?" + string.Join("&", JObject.FromObject(Sql).Properties().Select(p => p.Name + "=" + Uri.EscapeDataString((string)p.Value))));
            Assert.Contains(list, c => (string)c["Name"] == "Dział (e-Pracownik)" && (int)c["DictionaryId"] == 1);
        }

        [Fact]
        public void Orders_have_optional_date_bounds()
        {
            var all = (JArray)Api.Ok("POST", "Import/OrdersDictionary", Sql);
            var some = (JArray)Api.Ok("POST", "Import/OrdersDictionary", With(new { StartDate = "2026-02-01", EndDate = "2026-06-30" }));
            // Without bounds all orders come back, ids 1, 2, 6 and 8. With the start and end dates
            // only orders 2 and 6 remain.
            Assert.Equal(new[] { 1, 2, 6, 8 }, all.Select(o => (int)o["Id"]));
            Assert.Equal(new[] { 2, 6 }, some.Select(o => (int)o["Id"]));
        }

        [Fact]
        public void Payroll_values_of_the_configured_kind_since_the_last_synchronization()
        {
            var period = new { StartDate = "2026-01-01", FinishDate = "2026-12-31" };
            // Both requests use one period. The second adds LastSynchronizationTime, so it returns
            // only rows changed since then, each with an action number.
            var all = (JArray)Api.Ok("POST", "Import/PayrollValues", With(period));
            var since = (JArray)Api.Ok("POST", "Import/PayrollValues", With(new { period.StartDate, period.FinishDate, LastSynchronizationTime = "2026-12-02T16:20:00" }));
            Assert.Equal(7, all.Count);
            Assert.Contains(all, v => (string)v["templateName"] == "Pakowanie" && (decimal)v["value"] == 40m && (bool)v["WorkOut"]);
            // Wiersze zmienione dokładnie w chwili synchronizacji wracają jako nowe, późniejsze jako zmiany.
            Assert.Equal(new[] { "0:8", "1:7.5", "1:20", "0:40" }, since.Select(v => $"{(int)v["action"]}:{(decimal)v["value"]}"));
        }

        [Fact]
        public void Payroll_values_of_the_time_sheet_kind_and_of_no_kind()
        {
            // settings is static and the repository reads it, so the current value is kept here
            // and the outer finally restores it even when an assertion fails.
            var kept = WebAPIConfig.settings;
            try
            {
                WebAPIConfig.settings = new Settings { payrollType = Settings.PayrollType.Symfonia_Logic };
                // The null argument is the synchronization time, so every value in the period is
                // returned, read from the table named by the last argument.
                var values = repo.GetPayrollValues(Conn(), new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), null, "LS_SYNCHROT").Result;
                Assert.Equal(new[] { "Biuro:8", "Biuro:6.5", "Produkcja:120", "Produkcja:95" }, values.Select(v => $"{v.templateName}:{v.value}"));
                // endDate carries a time of day, which is checked here for the third value.
                Assert.Equal(new DateTime(2026, 12, 3, 6, 0, 0), values[2].endDate);
                // Po synchronizacji: wiersz z usun = 1 jest do usunięcia, z usun = 0 do zmiany.
                var since = repo.GetPayrollValues(Conn(), new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), new DateTime(2026, 12, 2, 7, 0, 0), "LS_SYNCHROT").Result;
                // Read straight from the repository, action prints as its enum name, whereas the
                // HTTP route serialized it as a number.
                Assert.Equal(new[] { "create", "create", "update", "delete" }, since.Select(v => v.action.ToString()));
                // Dzień, którego wzorzec ma pusty cykl, jest pomijany, a reszta importu zostaje.
                Exec("INSERT INTO KD.SCH_CZAS (id, typ, poc, kon) VALUES (12, 0, 0, 0);" +
                    "INSERT INTO KD.INST_SCH_CZAS VALUES (12, 4, 50, '2026-11-01 00:00:00.000', 0, '2026-11-02 00:00:00.000', '2026-11-02 00:00:00.000', 20261101000000);" +
                    "INSERT INTO KD.LS_SYNCHROT VALUES (4, 'Biuro', '2026-11-02 00:00:00.000', 2, 'NB-1', 'GODZ', 8.0, 8.0, 'h', 0, '2026-11-03 00:00:00.000', 0)");
                try
                {
                    // The added row for employee 4 uses pattern 12, whose cycle starts and ends at
                    // zero. The count stays at four, so that day adds nothing and the import
                    // doesn't fail.
                    Assert.Equal(4, repo.GetPayrollValues(Conn(), new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), null, "LS_SYNCHROT").Result.Count);
                }
                finally
                {
                    // The cleanup sits in finally so the extra rows never stay in tables that
                    // other tests read.
                    Exec("DELETE FROM KD.LS_SYNCHROT WHERE pracownik = 4; DELETE FROM KD.INST_SCH_CZAS WHERE wzorzec = 12; DELETE FROM KD.SCH_CZAS WHERE id = 12");
                }
                WebAPIConfig.settings = null;
                // With settings null no payroll kind is configured, and the result is an empty
                // list rather than an exception.
                Assert.Empty(repo.GetPayrollValues(Conn(), new DateTime(2026, 1, 1), new DateTime(2026, 12, 31), null, "LS_SYNCHROT").Result);
            }
            finally
            {
                WebAPIConfig.settings = kept;
            }
        }

        [Fact]
        public void Employees_configuration_by_role_behind_the_licence()
        {
            // Roles go in as a list of strings, with the person's id second where a role needs
            // one. HRManager needs no id and sees users 1, 2 and 3.
            var all = repo.GetEmployeesConfiguration(Conn(), new List<string> { "HRManager" }, "").Result;
            Assert.Equal(new[] { 1, 2, 3 }, all.Users.Select(u => u.foreignId));
            var produkcja = all.Groups.Single(g => g.foreignId == 203);
            Assert.Equal("Produkcja", produkcja.importName);
            // In group 203 user 2 is listed as a manager but not as an employee of that group.
            Assert.Contains(produkcja.users, u => u.foreignId == 2 && u.isManager && !u.isEmployee);
            // The Employee role with id 2 returns only that user.
            var self = repo.GetEmployeesConfiguration(Conn(), new List<string> { "Employee", "2" }, "").Result;
            Assert.Equal(2, self.Users.Single().foreignId);
            // Kierownik widzi grupy, w których jest przełożonym (203) albo zastępcą (201).
            var manager = repo.GetEmployeesConfiguration(Conn(), new List<string> { "Manager", "2" }, "").Result;
            Assert.Equal(new[] { 1, 3 }, manager.Users.Select(u => u.foreignId).OrderBy(i => i));
        }

        [Fact]
        public void Employees_configuration_from_the_organisational_structure()
        {
            // With a component of this name present, the configuration is expected to come from
            // the organisational structure. The finally removes the component and the
            // ePra_LastTimestamp row stored for definition 900.
            Exec("INSERT INTO KD.SKLADNIKI (id, nazwa) VALUES (900, 'Struktura organizacyjna')");
            try
            {
                // Dział produkcji nie ma kierownika ani zastępcy, a umowa pracownika 3 nie ma końca.
                var all = repo.GetEmployeesConfiguration(Conn(), new List<string> { "HRManager" }, "").Result;
                Assert.Equal(new[] { 1, 2, 3 }, all.Users.Select(u => u.foreignId).OrderBy(i => i));
                // An employee whose unit has neither a manager nor a deputy gets managerForeignId
                // 0 rather than null.
                Assert.Contains(all.Groups.Single(g => g.foreignId == 3).users, u => u.foreignId == 3 && u.managerForeignId == 0);
                var manager = repo.GetEmployeesConfiguration(Conn(), new List<string> { "Manager", "1" }, "").Result;
                // In this mode manager 1 gets back only user 1.
                Assert.Equal(new[] { 1 }, manager.Users.Select(u => u.foreignId));
            }
            finally
            {
                Exec("DELETE FROM KD.SKLADNIKI WHERE id = 900; DELETE FROM KD.ePra_LastTimestamp WHERE definition_id = 900");
            }
        }

        [Fact]
        public void Structure_and_departments_behind_the_licence()
        {
            var structure = repo.GetOrganizationalStructure(Conn()).Result;
            // The root unit prints an empty id_stnad because its parent id is null, while both
            // departments point to unit 1.
            Assert.Equal(new[] { "Dział kadr:1", "Dział produkcji:1", "Zarząd:" }, structure.Select(s => $"{s.nazwa}:{s.id_stnad}"));
            var departments = repo.GetEmployees(Conn()).Result;
            // GetEmployees also returns departments, and department 203 has an empty login.
            Assert.Contains(departments, d => d.foreignId == 203 && d.name == "Produkcja" && d.login == "");
        }

        [Fact]
        public void Events_behind_the_licence_filtered_by_templates_and_period()
        {
            var definitions = repo.GetHREvents(Conn()).Result;
            // Conflicts is a list of definition ids; definition 2 conflicts with 1, 3 and 5.
            Assert.Equal(new[] { 1, 3, 5 }, definitions.Single(d => d.Id == 2).Conflicts);
            var all = repo.GetHREventsInstances(Conn(), new DateTime(2026, 1, 1), null, "").Result;
            // The last argument filters by template name, and an empty string applies no filter.
            // That gives 5 instances against 3 for Biuro, with employee 2 appearing twice.
            var biuro = repo.GetHREventsInstances(Conn(), new DateTime(2026, 1, 1), null, "Biuro").Result;
            Assert.Equal(5, all.Count);
            Assert.Equal(new[] { 1, 2, 2 }, biuro.Select(e => e.EmployeeId));
            // The period query for employee 3 finds exactly one instance, with its Guid and its
            // start and finish times.
            var period = repo.GetHREventsInstancesInPeriod(Conn(), new DateTime(2027, 1, 1), new DateTime(2027, 1, 31), 3).Result.Single();
            Assert.Equal(new Guid("5f1c2d3e-0003-4b7a-9c11-00000000a003"), period.EventGuid);
            Assert.Equal((new DateTime(2027, 1, 12, 8, 0, 0), new DateTime(2027, 1, 12, 16, 0, 0)), (period.StartDate, period.FinishDate));
        }

        [Fact]
        public void Work_time_for_employee_behind_the_licence_with_and_without_a_schedule()
        {
            // Employee 4's three days are non-working, non-working and working, and the working
            // day ends at 16:00.
            var days = repo.GetWorkTimeForEmployee(4, new DateTime(2026, 12, 5), new DateTime(2026, 12, 7), Conn()).Result;
            Assert.Equal(new[] { false, false, true }, days.Select(d => d.IsWorkingDay));
            Assert.Equal(new DateTime(2026, 12, 7, 16, 0, 0), days[2].FinishDate);
            // On this day employee 1 has no schedule, so the single day comes back as non-working
            // with a null StartDate.
            var none = repo.GetWorkTimeForEmployee(1, new DateTime(2000, 1, 3), new DateTime(2000, 1, 3), Conn()).Result.Single();
            Assert.False(none.IsWorkingDay);
            Assert.Null(none.StartDate);
        }
    }

    /// <summary>
    /// JObject.Merge returns void, so Merge2 returns the left object to let With stay a single
    /// expression. The left object is changed in place.
    /// </summary>
    static class JsonMerge
    {
        public static JObject Merge2(this JObject a, JObject b) { a.Merge(b); return a; }
    }
}
