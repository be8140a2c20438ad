/*
 * Integration tests that write HR data through the service's routes or directly through an
 * HRFrameworkScope, then read it back through the scope or the service. Erp builds each request
 * body from fixed ERP and SQL credentials, and InScope opens a scope and always logs it off.
 * Values and Data shape the reads and writes of component values. The assertions rely on fixed ids
 * of seeded employees and components. Several tests leave written values behind or change existing
 * rows, such as the description of component 19.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ePracownik_out.Data;
using ePracownik_out.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ePracownik.Tests
{
    /// <summary>
    /// Zadania idące przez SDK systemu kadrowego (HRFrameworkScope). Trasy za licencją: odmowa
    /// przez HTTP, a zadanie przez metodę HRFrameworkScope z ustawieniami z web.config.
    /// </summary>
    public class HRSdkTests
    {
        /// <summary>
        /// The properties of extra are merged onto the credentials, so Erp(new { HRDataCollection =
        /// ... }) sends the key, server, catalog and both logins plus that collection, while an
        /// empty extra sends only the credentials.
        /// </summary>
        static JObject Erp(object extra)
        {
            var body = JObject.FromObject(new { Key = Api.Key, Server = "127.0.0.1,14330", InitialCatalog = "KIP", UserErp = "Administrator", PasswordErp = "Admin123!", UserMsSql = "ePracownik", PasswordMsSql = "Haslo123!" });
            body.Merge(JObject.FromObject(extra));
            return body;
        }

        static T InScope<T>(Func<HRFrameworkScope, T> job)
        {
            // The finally block logs the user off and closes the firm even when job throws, so the
            // expected exception in the foreign-serial check still leaves the scope closed for the
            // next test.
            var scope = HRFrameworkScope.GetInstance(ConnectionStringHelper.SymfServer(), ConnectionStringHelper.SymfDatabase(), ConnectionStringHelper.SymfUser(), ConnectionStringHelper.SymfPassword());
            try { return job(scope); }
            finally { scope.CloseFirmLogOffUser(); }
        }

        /// <summary>
        /// Reads all the given components for a single employee, where a non-null since narrows the
        /// read to later changes, and flattens the results' Values lists into one list.
        /// </summary>
        static List<HRComponent2EmployeeModel> Values(List<int> components, int employee, DateTime? since = null) =>
            InScope(s => s.GetHRComponentValues(components, new List<int> { employee }, "", since, KipTests.Conn(), "", null, null)).SelectMany(v => v.Values).ToList();

        /// <summary>
        /// Builds one value record valid from start until 9998-12-31; an empty ParentComponentName
        /// is used for components outside a group, and DataIndex defaults to 0.
        /// </summary>
        static object Data(int employee, string component, string parent, string value, string start = "2027-01-01", int index = 0) =>
            new { EmployeeId = employee, ComponentName = component, ParentComponentName = parent, Value = value, Start = start, Finish = "9998-12-31", DataIndex = index };

        [Theory]
        [InlineData("Import/HRComponentsAPI")]
        [InlineData("Import/HRComponentsValuesAPI")]
        [InlineData("Export/HREventsAPI")]
        public void Licence_routes_are_refused(string path)
        {
            var (status, body) = Api.Send("POST", path, Erp(new { }));
            // The licence refusal arrives as status 500 with the licence file named in the body,
            // not as an authorization status.
            Assert.Equal(500, status);
            Assert.Contains("ePracownik.lic", body);
        }

        [Fact]
        public void Components_full_and_incremental_behind_the_licence_and_a_foreign_serial()
        {
            var all = InScope(s => s.GetHRComponents(KipTests.Conn(), null, "")).Values;
            // The group Przydział służbowy must list exactly components 17 and 18 as its elements,
            // and component 22 must not be returned at all.
            Assert.Equal(new[] { 17, 18 }, all.Single(c => c.Name == "Przydział służbowy").Elements);
            Assert.DoesNotContain(all, c => c.Id == 22);
            // Taken a second before the UPDATE of component 19's description, so the incremental
            // read after it is expected to return component 19 and nothing else.
            var since = DateTime.Now.AddSeconds(-1);
            using (var con = new SqlConnection(KipTests.Conn()))
            {
                con.Open();
                var command = new SqlCommand("UPDATE KD.SKLADNIKI SET opis = @opis WHERE id = @id", con);
                command.Parameters.AddWithValue("opis", "Badanie lekarskie");
                command.Parameters.AddWithValue("id", 19);
                command.ExecuteNonQuery();
            }
            Assert.Equal(new[] { 19 }, InScope(s => s.GetHRComponents(KipTests.Conn(), since, "")).Values.Select(c => c.Id));
            // The same full read with another serial number must fail.
            Assert.ThrowsAny<Exception>(() => InScope(s => s.GetHRComponents(KipTests.Conn(), null, "INNY-NUMER")));
        }

        [Fact]
        public void Single_and_grouped_values_written_then_read_back()
        {
            // One standalone value and two values of the same group, the second with DataIndex 1;
            // each returned record must report Status true.
            var saved = (JArray)Api.Ok("POST", "Export/HRComponentsValuesAPI", Erp(new
            {
                HRDataCollection = new[] { Data(2, "E-mail pracownika", "", "anna@firma.pl"), Data(2, "Jednostka", "Przydział służbowy", "Księgowość"), Data(2, "Uwagi", "Przydział służbowy", "Pokój 7", index: 1) }
            }));
            Assert.All(saved, d => Assert.True((bool)d["Status"]));
            var values = Values(new List<int> { 10, 16 }, 2);
            Assert.Contains(values, v => v.HRComponentId == 10 && v.Value == "anna@firma.pl" && v.Startdate == new DateTime(2027, 1, 1));
            // The grouped value comes back under main component 16 with element id 18.
            Assert.Contains(values, v => v.HRMainComponentId == 16 && v.HRComponentId == 18 && v.Value == "Pokój 7");
        }

        [Fact]
        public void Values_of_an_unknown_employee_or_component_are_not_saved()
        {
            var saved = (JArray)Api.Ok("POST", "Export/HRComponentsValuesAPI", Erp(new
            {
                HRDataCollection = new[] { Data(99, "E-mail pracownika", "", "x"), Data(2, "Nieznany", "", "x"), Data(2, "Jednostka", "Przydział służbowy", "Księgowość"), Data(99, "Jednostka", "Przydział służbowy", "Księgowość") }
            }));
            // Błąd pierwszego rekordu pracownika dotyczy jego rekordów, nie zapisanego wcześniej pracownika.
            Assert.Equal(new[] { false, false, true, false }, saved.Select(d => (bool)d["Status"]));
            // The first and last records both belong to employee 99, and both must name that
            // employee in their error.
            Assert.All(new[] { saved[0], saved[3] }, d => Assert.Contains("Id Pracownika: 99", (string)d["Error"]));
        }

        [Fact]
        public void Values_by_the_portal_version()
        {
            var saved = (JArray)Api.Ok("POST", "Export/HRComponentsValues", Erp(new { HRDataCollection = new[] { Data(3, "Płaca zasadnicza", "", "7200,50", "2027-02-01") } }));
            Assert.True((bool)saved.Single()["Status"]);
            // The portal route accepts a decimal comma: 7200,50 is stored and read back as 7200.5,
            // dated from the given start of 2027-02-01.
            Assert.Contains(Values(new List<int> { 20 }, 3), v => v.Value == "7200.5" && v.Startdate == new DateTime(2027, 2, 1));
        }

        [Fact]
        public void A_value_missing_from_the_dictionary_is_added_to_it()
        {
            var saved = (JArray)Api.Ok("POST", "Export/HRComponentsValuesAPI", Erp(new { HRDataCollection = new[] { Data(3, "Stanowisko", "", "Doradca", "2027-02-01") } }));
            Assert.True((bool)saved.Single()["Status"]);
            // Component 14's dictionary must now hold the new element, and employee 3 must have it
            // as a value.
            var positions = InScope(s => s.GetHRComponents(KipTests.Conn(), null, "")).Values.Single(c => c.Id == 14).DictionaryElements;
            Assert.Contains(positions, e => e.ElementName == "Doradca");
            Assert.Contains(Values(new List<int> { 14 }, 3), v => v.Value == "Doradca");
        }

        [Fact]
        public void A_value_missing_from_the_dictionary_is_added_by_the_portal_version()
        {
            var saved = (JArray)Api.Ok("POST", "Export/HRComponentsValues", Erp(new { HRDataCollection = new[] { Data(2, "Stanowisko", "", "Konsultant", "2027-03-01") } }));
            Assert.True((bool)saved.Single()["Status"]);
            // The same check through the portal route, for employee 2 and a different start date.
            Assert.Contains(Values(new List<int> { 14 }, 2), v => v.Value == "Konsultant" && v.Startdate == new DateTime(2027, 3, 1));
        }

        [Fact]
        public void UCP_values_and_settlements()
        {
            var ucp = new { ComponentIds = new[] { 13575 }, EmployeeIds = new[] { 3 } };
            var before = (JArray)Api.Ok("POST", "Import/HRUcpValuesAPI", Erp(ucp));
            // Component 13575 of employee 3 must start with the values 120 and 37, in that order.
            Assert.Equal(new[] { "120", "37" }, before.SelectMany(v => v["Values"]).Select(v => (string)v["Value"]));
            var settlements = new[] { new { EmployeeId = 3, SettlementDate = "2026-12-10", TotalPayment = 100m, OrderNumber = "UZ/1" }, new { EmployeeId = 3, SettlementDate = "2026-12-11", TotalPayment = 250m, OrderNumber = "UZ/1" } };
            var saved = (JArray)Api.Ok("POST", "Export/HRUcpSettlementsAPI", Erp(new { HRUcpSettlementCollection = settlements }));
            // The two settlements of 100 and 250, both with order number UZ/1, are each returned
            // with TotalPayment 350, the sum of both, and the first must get a positive ERP id.
            Assert.All(saved, s => Assert.Equal(350m, (decimal)s["TotalPayment"]));
            Assert.True((int)saved[0]["SettlementIdErp"] > 0);
            // Component 13, changed within the last minute, must now read 350 for employee 3.
            var written = (JArray)Api.Ok("POST", "Import/HRUcpValuesAPI", Erp(new { ComponentIds = new[] { 13 }, EmployeeIds = new[] { 3 }, LastSynchronizationTime = DateTime.Now.AddMinutes(-1) }));
            Assert.Equal("350", (string)written.Single()["Values"].Single()["Value"]);
        }

        [Fact]
        public void Events_created_behind_the_licence_then_deleted()
        {
            // Converts a March 2027 day and hour to Unix milliseconds, the units HREvent's Start
            // and Finish use; DateTimeOffset treats the unspecified DateTime as local time, so
            // Ms(3, 0) is local midnight on 3 March.
            long Ms(int day, int hour) => new DateTimeOffset(new DateTime(2027, 3, day, hour, 0, 0)).ToUnixTimeMilliseconds();
            var events = new List<HREvent>
            {
                new HREvent { EmployeeId = 1, EventName = "Urlop wypoczynkowy", EventType = 0, Start = Ms(1, 0), Finish = Ms(3, 0) },
                new HREvent { EmployeeId = 1, EventName = "Nie ma takiego", EventType = 0, Start = Ms(1, 0), Finish = Ms(3, 0) },
            };
            // Saved through the SDK because the event route is refused over HTTP; the event with
            // an unknown name must fail while the other succeeds.
            var saved = InScope(s => s.SaveHREventsCollection(events));
            Assert.True(saved[0].Status);
            Assert.False(saved[1].Status);
            // A DELETE with a JSON body: the saved Guid must be deleted, while a fresh random Guid
            // must report failure.
            var deleted = Api.Ok("DELETE", "Export/DeleteHREventsAPI", Erp(new { HREventCollection = new[] { new { EmployeeId = 1, saved[0].Guid }, new { EmployeeId = 1, Guid = Guid.NewGuid() } } }));
            Assert.Equal(new[] { true, false }, deleted.Select(d => (bool)d["Status"]));
        }

        [Fact]
        public void Work_time_written_then_read_back()
        {
            // Taken before writing, so the later read that passes it as LastSynchronizationTime
            // includes the new work time.
            var since = DateTime.Now.AddSeconds(-1);
            // One entry of each kind: a periodic pattern with offset 517 and priority 7, a one-day
            // pattern, and overtime hours running from 22:00 past midnight to 02:00.
            var work = new
            {
                PeriodicPatterns = new[] { new { EmployeeId = 3, PatternId = 11, PatternStartDate = "2027-04-05", PatternFinishDate = "2027-04-30", Offset = 517, Priority = 7 } },
                DayPatterns = new[] { new { EmployeeId = 3, PatternId = 3, PatternStartDate = "2027-04-10", PatternFinishDate = "2027-04-10", Priority = 9 } },
                Hours = new[] { new { EmployeeId = 3, Day = "2027-04-17", StartTime = "2027-04-17T22:00:00", FinishTime = "2027-04-18T02:00:00", WorkTimeType = "Nadgodziny" } },
            };
            var saved = Api.Ok("POST", "Export/WorkTimeAPI", Erp(new { WorkTimeCollection = new[] { work } }));
            // Only the status of the hours entry is checked here; the patterns are checked through
            // the read that follows.
            Assert.True((bool)saved[0]["Hours"][0]["Status"]);
            // Unlike the other calls, this body starts from KipTests.Sql instead of Erp.
            var read = Api.Ok("POST", "Import/WorkTimePatternsInstances", JObject.FromObject(KipTests.Sql).Merge2(JObject.FromObject(new { StartDate = "2027-04-01", LastSynchronizationTime = since })));
            var model = read.Single();
            Assert.Contains(model["PeriodicPatterns"], p => (int)p["PatternId"] == 11 && (int)p["Offset"] == 517 && (int)p["Priority"] == 7);
            // Dates are compared as strings, which works because Api.Ok leaves them unparsed.
            Assert.Contains(model["DayPatterns"], p => (int)p["PatternId"] == 3 && (string)p["PatternStartDate"] == "2027-04-10T00:00:00");
            Assert.Contains(model["Hours"], h => (string)h["FinishTime"] == "2027-04-18T02:00:00" && (string)h["WorkTimeType"] == "Nadgodziny");
        }
    }
}
