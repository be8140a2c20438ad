/*
 * Drives the R2P payroll routes over HTTP, each test against databases that make-db.sh builds in a
 * new temp directory. xUnit creates a class instance per test, so the ini field initializer gives
 * every test its own copy. Body sends that copy's r2p.ini path, a login and a Nip with every
 * request. Tests write through Export routes and read the results back through Import routes, so
 * each one's changes stay in its own copy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ePracownik.Tests
{
    /// <summary>
    /// Zadania programu płacowego; każda klasa testów pracuje na świeżej kopii baz zastępczej
    /// biblioteki (stubs/R2PApi).
    /// </summary>
    public class PayrollTests
    {
        /// <summary>
        /// The default Nip that Body sends when no other is given.
        /// </summary>
        public const string Alfa = "525-100-20-30";
        readonly string ini = FreshIni();

        /// <summary>
        /// Runs make-db.sh through bash with a directory named by a new Guid, and blocks until the
        /// script exits. The script is looked up two directories above the test binaries, and the
        /// returned path points at the r2p.ini inside the new directory.
        /// </summary>
        public static string FreshIni()
        {
            var dir = Path.Combine(Path.GetTempPath(), "r2p-" + Guid.NewGuid().ToString("N"));
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "R2PApi", "make-db.sh");
            Process.Start(new ProcessStartInfo("bash", $"\"{script}\" \"{dir}\"") { UseShellExecute = false }).WaitForExit();
            return Path.Combine(dir, "r2p.ini");
        }

        /// <summary>
        /// Extra fields are merged over the defaults, so an extra R2PlatnikPassword replaces the
        /// default one. Passing nip: null sends Nip as a JSON null.
        /// </summary>
        public JObject Body(object extra = null, string nip = Alfa)
        {
            var body = JObject.FromObject(new { R2PlatnikConfigPath = ini, R2PlatnikUser = "admin", R2PlatnikPassword = "admin", Nip = nip });
            if (extra != null) body.Merge(JObject.FromObject(extra));
            return body;
        }

        /// <summary>
        /// Returns Unix milliseconds for midnight of the given day, the form the event routes take
        /// for Start and Finish. The DateTime has no kind, so DateTimeOffset applies the local
        /// offset.
        /// </summary>
        static long Ms(int y, int m, int d) => new DateTimeOffset(new DateTime(y, m, d)).ToUnixTimeMilliseconds();

        [Fact]
        public void Employees_by_nip_without_nip_and_for_an_unknown_nip()
        {
            // Alfa has six users, and user 5 is unblocked while user 1 is blocked. A null Nip also
            // gives six, another known Nip gives two, and an unknown Nip is refused with 401.
            var users = (JArray)Api.Ok("POST", "Import/R2PEmployees", Body())["Users"];
            Assert.Equal(6, users.Count);
            Assert.False((bool)users.Single(u => (int)u["foreignId"] == 5)["blocked"]);
            Assert.True((bool)users.Single(u => (int)u["foreignId"] == 1)["blocked"]);
            Assert.Equal(6, Api.Ok("POST", "Import/R2PEmployees", Body(nip: null))["Users"].Count());
            Assert.Equal(2, Api.Ok("POST", "Import/R2PEmployees", Body(nip: "7791234567"))["Users"].Count());
            Assert.Equal(401, Api.Send("POST", "Import/R2PEmployees", Body(nip: "000")).Status);
        }

        [Fact]
        public void HR_values_written_read_back_and_an_unknown_element_stops_the_save()
        {
            // The unknown element in the third item stops the save. Only the two items before it
            // come back, and employee 3's first name stays as it was.
            var data = new[]
            {
                new { EmployeeId = 2, ComponentName = "ulica", ParentComponentName = "Adres zamieszkania", Value = "Polna", Start = "2026-01-01", Finish = "2026-12-31" },
                new { EmployeeId = 2, ComponentName = "e-mail pracownika", ParentComponentName = "", Value = "jk@alfa.pl", Start = "2026-01-01", Finish = "2026-12-31" },
                new { EmployeeId = 2, ComponentName = "nieznany", ParentComponentName = "", Value = "x", Start = "2026-01-01", Finish = "2026-12-31" },
                new { EmployeeId = 3, ComponentName = "imię", ParentComponentName = "", Value = "Pawel", Start = "2026-01-01", Finish = "2026-12-31" },
            };
            var saved = (JArray)Api.Ok("POST", "Export/R2PHRComponentsValuesAPI", Body(new { HRDataCollection = data }));
            Assert.Equal(new[] { "ulica", "e-mail pracownika" }, saved.Select(d => (string)d["ComponentName"]));
            var users = Api.Ok("POST", "Import/R2PEmployees", Body())["Users"];
            Assert.Equal("jk@alfa.pl", (string)users.Single(u => (int)u["foreignId"] == 2)["email"]);
            Assert.Equal("Piotr", (string)users.Single(u => (int)u["foreignId"] == 3)["firstName"]);
        }

        [Fact]
        public void HR_values_of_an_unknown_employee_are_not_saved()
        {
            // Both items for employee 99 are dropped while employee 3's item is saved, so the
            // response lists only employee 3.
            var data = new[]
            {
                new { EmployeeId = 99, ComponentName = "imię", ParentComponentName = "", Value = "X", Start = "2026-01-01", Finish = "2026-12-31" },
                new { EmployeeId = 99, ComponentName = "ulica", ParentComponentName = "Adres zamieszkania", Value = "Leśna", Start = "2026-01-01", Finish = "2026-12-31" },
                new { EmployeeId = 3, ComponentName = "ulica", ParentComponentName = "Adres zamieszkania", Value = "Leśna", Start = "2026-01-01", Finish = "2026-12-31" },
            };
            // Nieznany pracownik elementu zgrupowanego pomija tylko swoją grupę.
            Assert.Equal(new[] { 3 }, Api.Ok("POST", "Export/R2PHRComponentsValuesAPI", Body(new { HRDataCollection = data })).Select(d => (int)d["EmployeeId"]));
        }

        [Fact]
        public void Events_and_absences_written_read_back_and_deleted()
        {
            // Four events go in: two known ones, one for an unknown employee and one with an
            // unknown name. The third gets Status false and the fourth an empty Guid.
            var events = new object[]
            {
                new { EmployeeId = 2, EventName = "Urlop wypoczynkowy", EventType = 0, Start = Ms(2026, 7, 6), Finish = Ms(2026, 7, 8) },
                new { EmployeeId = 3, EventName = "Urlop bezpłatny", EventType = 0, Start = Ms(2026, 7, 6), Finish = Ms(2026, 7, 8) },
                new { EmployeeId = 99, EventName = "Urlop wypoczynkowy", EventType = 0, Start = Ms(2026, 7, 6), Finish = Ms(2026, 7, 8) },
                new { EmployeeId = 3, EventName = "Nieznane", EventType = 0, Start = Ms(2026, 7, 6), Finish = Ms(2026, 7, 8) },
            };
            var saved = (JArray)Api.Ok("POST", "Export/R2PHREventsAPI", Body(new { HREventCollection = events }));
            Assert.Equal(new[] { true, true, false }, saved.Take(3).Select(e => (bool)e["Status"]));
            Assert.Equal(Guid.Empty, (Guid)saved[3]["Guid"]);
            var read = Api.Ok("POST", "Import/R2PHREventsInstances", Body(new { StartDate = "2026-07-01" }));
            // Reading from the start date returns only the two saved instances, each with its
            // employee and definition id.
            Assert.Equal(new[] { "2:90035", "3:90059" }, read.Select(e => $"{e["EmployeeId"]}:{e["EventDefinitionId"]}"));
            // The Guid returned by the write is the EventGuid read back, which is what the delete
            // below uses.
            Assert.Equal((string)saved[0]["Guid"], (string)read[0]["EventGuid"]);

            // The delete carries one real Guid and one new random Guid, so the statuses are true
            // then false, and one instance remains afterwards.
            var deleted = Api.Ok("DELETE", "Export/DeleteR2PHREventsAPI", Body(new { HREventCollection = new[] { new { EmployeeId = 2, Guid = (Guid)saved[0]["Guid"] }, new { EmployeeId = 2, Guid = Guid.NewGuid() } } }));
            Assert.Equal(new[] { true, false }, deleted.Select(e => (bool)e["Status"]));
            Assert.Single(Api.Ok("POST", "Import/R2PHREventsInstances", Body(new { StartDate = "2026-07-01" })));
            // A wrong R2PlatnikPassword merged over the default is refused with 401.
            Assert.Equal(401, Api.Send("POST", "Import/R2PHREventsInstances", Body(new { StartDate = "2026-07-01", R2PlatnikPassword = "zle" })).Status);
        }

        [Fact]
        public void Payroll_values_of_a_month()
        {
            // The month has 16 values, and employee 3 has two values of 300. A month with no data
            // returns an empty array, not an error.
            var values = (JArray)Api.Ok("POST", "Import/R2PPayrollValues", Body(new { StartDate = "2024-01-01", FinishDate = "2024-01-31" }));
            Assert.Equal(16, values.Count);
            Assert.Equal(2, values.Count(v => (int)v["EmployeeId"] == 3 && (double)v["PayrollComponentValue"] == 300.0));
            Assert.Contains(values, v => (int)v["EmployeeId"] == 1 && (int)v["PayrollComponentId"] == 100001 && (double)v["PayrollComponentValue"] == 7500.0);
            Assert.Empty((JArray)Api.Ok("POST", "Import/R2PPayrollValues", Body(new { StartDate = "2023-01-01", FinishDate = "2023-01-31" })));
        }

        [Fact]
        public void Work_days_written_to_a_new_card_and_an_unknown_employee_skipped()
        {
            // The first entry covers two dates with start and end times, and the second covers a
            // single date without times. Together they give three true statuses per known
            // employee.
            var hours = new object[]
            {
                new { Dates = new[] { "2024-05-06", "2024-05-07" }, IsHoliday = false, StartTime = "08:00:00", EndTime = "16:20:00" },
                new { Dates = new[] { "2024-06-08" }, IsHoliday = false },
            };
            // This route returns a serialized tuple, with the per-employee results in Item1 and
            // the status code 200 in Item2.
            var result = Api.Ok("POST", "Export/R2PWorkTimeAPI", Body(new { WorkTimeCollection = new[] { new { ForeignId = 1, Hours = hours } } }));
            Assert.Equal(200, (int)result["Item2"]);
            Assert.Equal(3, result["Item1"][0]["Statuses"].Count(s => (bool)s["Status"]));
            // Nieznany pracownik nie przerywa zapisu pozostałych i nie dostaje statusów.
            var both = Api.Ok("POST", "Export/WorkDays", Body(new { WorkTimeCollection = new[] { new { ForeignId = 99, Hours = hours }, new { ForeignId = 2, Hours = hours } } }));
            // Employee 2's result comes first although 99 was sent first, and 99 has no true
            // status.
            Assert.Equal(new[] { "2:3", "99:0" }, both.Select(r => $"{r["ForeignId"]}:{r["Statuses"].Count(s => (bool)s["Status"])}"));
        }

        [Fact]
        public void HR_components_with_dictionaries_groups_and_an_unknown_nip()
        {
            var components = Api.Ok("POST", "Import/R2PHRComponents", Body())["Values"];
            // Dictionary components carry their elements, and the first element name is checked
            // for two of them.
            Assert.Equal("dolnośląskie", (string)components.Single(c => (string)c["Name"] == "województwo")["DictionaryElements"][0]["ElementName"]);
            Assert.Equal("Polska", (string)components.Single(c => (string)c["Name"] == "kraj")["DictionaryElements"][0]["ElementName"]);
            // A group component lists its member element ids in order.
            Assert.Equal(new[] { 90049, 8490, 13465, 8397, 8469, 14809 }, components.Single(c => (string)c["Name"] == "Umowa o pracę")["Elements"].Select(e => (int)e));
            // An unknown Nip gives 404 on this route, while R2PEmployees answers 401.
            Assert.Equal(404, Api.Send("POST", "Import/R2PHRComponents", Body(nip: "111-111-11-11")).Status);
        }

        [Fact]
        public void HR_component_values_written_then_read_back()
        {
            // The values cover a single element, a dictionary element given as its number in text,
            // and three elements of one contract group.
            var data = new[]
            {
                new { EmployeeId = 4, ComponentName = "telefon służbowy", ParentComponentName = "", Value = "600700800", Start = "2026-01-01", Finish = "2026-12-31" },
                new { EmployeeId = 2, ComponentName = "województwo", ParentComponentName = "Adres zamieszkania", Value = "10", Start = "2026-01-01", Finish = "2026-12-31" },
                new { EmployeeId = 3, ComponentName = "id umowy", ParentComponentName = "Umowa zlecenia", Value = "0", Start = "2025-02-01", Finish = "2025-06-30" },
                new { EmployeeId = 3, ComponentName = "treść", ParentComponentName = "Umowa zlecenia", Value = "Przegląd maszyn", Start = "2025-02-01", Finish = "2025-06-30" },
                new { EmployeeId = 3, ComponentName = "nr umowy", ParentComponentName = "Umowa zlecenia", Value = "UZ/7/2025", Start = "2025-02-01", Finish = "2025-06-30" },
            };
            Api.Ok("POST", "Export/R2PHRComponentsValuesAPI", Body(new { HRDataCollection = data }));
            // The read route returns one entry per employee, each with a Values list, and
            // SelectMany flattens them. Grouped elements carry the group's id in
            // HRMainComponentId.
            var values = Api.Ok("POST", "Import/R2PHRComponentsValuesAPI", Body()).SelectMany(v => v["Values"]).ToList();
            Assert.Contains(values, v => (int)v["EmployeeId"] == 4 && (int)v["HRComponentId"] == 90028 && (string)v["Value"] == "600700800");
            Assert.Contains(values, v => (int)v["EmployeeId"] == 2 && (int)v["HRComponentId"] == 8307 && (int?)v["HRMainComponentId"] == 8328 && (string)v["Value"] == "10");
            // FinishDate is read back as a date with midnight time and no offset.
            Assert.Contains(values, v => (int)v["EmployeeId"] == 3 && (int?)v["HRMainComponentId"] == 90030 && (string)v["Value"] == "Przegląd maszyn" && (string)v["FinishDate"] == "2025-06-30T00:00:00");
        }
    }
}
