/*
 * Tests that send JSON bodies to the work-time import and export endpoints through Api and check
 * the JSON that comes back. Kip builds each request body from KipTests.Sql plus the fields a test
 * adds. Instances and Employees wrap the pattern-instance import and collect the employee ids it
 * returns. The payroll tests build their bodies through PayrollTests.Body instead. The tests share
 * one back end, so the delete test and the work-days export change what later reads return.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ePracownik.Tests
{
    /// <summary>
    /// Czas pracy: wzorce i godziny z bazy systemu kadrowego oraz karty pracy programu płacowego.
    /// </summary>
    public class WorkTimeTests
    {
        static JObject Kip(object extra = null)
        {
            var body = JObject.FromObject(KipTests.Sql);
            // Merge copies the properties of extra onto the base body, and a scalar with the same
            // name is replaced. A null extra returns the base body unchanged.
            if (extra != null) body.Merge(JObject.FromObject(extra));
            return body;
        }

        /// <summary>
        /// The explicit cast throws if the response is not a JSON array.
        /// </summary>
        static JArray Instances(object extra) => (JArray)Api.Ok("POST", "Import/WorkTimePatternsInstances", Kip(extra));

        /// <summary>
        /// Flattens the periodic patterns, day patterns and hours of every model, then keeps each
        /// EmployeeId once. For example, ids 2, 2 and 3 give [2, 3].
        /// </summary>
        static int[] Employees(JArray models) => models.SelectMany(m => m["PeriodicPatterns"].Concat(m["DayPatterns"]).Concat(m["Hours"])).Select(p => (int)p["EmployeeId"]).Distinct().ToArray();

        [Fact]
        public void Pattern_instances_with_cycles_and_hours_past_midnight()
        {
            var all = Instances(new { StartDate = "2026-12-01" });
            // Single also asserts that exactly one model carries a periodic pattern for employee
            // 2.
            var anna = all.Single(m => m["PeriodicPatterns"].Any(p => (int)p["EmployeeId"] == 2));
            Assert.Contains(anna["PeriodicPatterns"], p => (int)p["PatternId"] == 11 && (int)p["Offset"] == 262 && (int)p["Priority"] == 5);
            // The shift is filed under its start day, 18 December, while FinishTime falls on the
            // next morning.
            var night = anna["Hours"].Single(h => (string)h["Day"] == "2026-12-18T00:00:00");
            Assert.Equal("2026-12-19T06:00:00", (string)night["FinishTime"]);
            Assert.Equal("Nadgodziny", (string)night["WorkTimeType"]);
            // Employee 4 must appear in none of the three lists.
            Assert.DoesNotContain(4, Employees(all));
        }

        [Fact]
        public void Pattern_instances_filtered_by_templates_and_last_synchronization()
        {
            // Assert.Equal compares the whole sequence, so the template filter must return
            // employee 2 and no one else.
            Assert.Equal(new[] { 2 }, Employees(Instances(new { StartDate = "2026-12-01", SynchronizationTemplates = "Księgowi" })));
            var since = Employees(Instances(new { StartDate = "2026-12-01", LastSynchronizationTime = "2026-12-11T13:00:00" }));
            Assert.Contains(2, since);
            Assert.DoesNotContain(1, since);
        }

        [Fact]
        public void Pattern_definitions_all_and_changed()
        {
            var all = Api.Ok("POST", "Import/WorkTimePatternsDefinitions", Kip());
            // Pattern 10 cycles through seven day patterns: five of id 1, then two of id 4.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 4, 4 }, all["PeriodicPatterns"].Single(p => (int)p["Id"] == 10)["DayPatternIds"].Select(i => (int)i));
            Assert.Equal("22:00:00", (string)all["DayPatterns"].Single(p => (string)p["Name"] == "Zmiana nocna")["StartTime"]);
            var changed = Api.Ok("POST", "Import/WorkTimePatternsDefinitions", Kip(new { LastSynchronizationTime = "2026-11-30" }));
            Assert.Equal(new[] { 11 }, changed["PeriodicPatterns"].Select(p => (int)p["Id"]));
        }

        [Fact]
        public void Redundant_pattern_rows_are_deleted()
        {
            // A local function, so each call queries again and sees the state left by the delete.
            int Cycles() => Instances(new { StartDate = "2026-12-01" }).SelectMany(m => m["PeriodicPatterns"]).Count(p => (int)p["EmployeeId"] == 2 && (int)p["PatternId"] == 11);
            Assert.Equal(2, Cycles());
            Assert.Equal(200, Api.Send("DELETE", "Export/DeleteRedundantWorkTime", Kip()).Status);
            Assert.Equal(1, Cycles());
        }

        [Fact]
        public void Payroll_work_days_written_then_read_back()
        {
            var payroll = new PayrollTests();
            var hours = new object[]
            {
                new { Dates = new[] { "2024-06-03", "2024-06-04" }, IsHoliday = false, StartTime = "08:00:00", EndTime = "16:00:00" },
                new { Dates = new[] { "2024-06-05" }, IsHoliday = false, StartTime = "22:00:00", EndTime = "06:00:00" },
            };
            Api.Ok("POST", "Export/WorkDays", payroll.Body(new { WorkTimeCollection = new[] { new { ForeignId = 3, Hours = hours } } }));
            var read = Api.Ok("POST", "Import/WorkDays", payroll.Body(new { StartDate = "2024-06-03", FinishDate = "2024-06-05" }));
            var days = read.Single(e => (int)e["ForeignId"] == 3)["Hours"];
            Assert.Equal(new[] { "2024-06-03T00:00:00", "2024-06-04T00:00:00" }, days[0]["Dates"].Select(d => (string)d));
            Assert.Equal("08:00:00", (string)days[0]["StartTime"]);
            // From 08:00 to 16:00 is 480 minutes. The 22:00 to 06:00 night shift is also 120 + 360
            // = 480.
            Assert.Equal(480, (int)days[0]["Minutes"]);
            Assert.Equal(480, (int)days[1]["Minutes"]);
            Assert.Equal("22:00:00", (string)days[1]["StartTime"]);
            // This compares the serialized text, so the second endpoint must return the same
            // values in the same order.
            Assert.Equal(read.ToString(), Api.Ok("POST", "Import/R2PWorkTimePatternsInstances", payroll.Body(new { StartDate = "2024-06-03", FinishDate = "2024-06-05" })).ToString());
        }

        [Fact]
        public void Payroll_pattern_definitions_behind_the_login()
        {
            var payroll = new PayrollTests();
            var defs = Api.Ok("POST", "Import/R2PWorkTimePatternsDefinitions", payroll.Body());
            Assert.Equal(8, defs["DayPatterns"].Count());
            Assert.Equal("Domyślny rodzaj pracy", (string)defs["WorkTimeTypes"][0]["Name"]);
            var wrong = payroll.Body();
            // Only the password is changed, so the 401 comes from the failed login alone.
            wrong["R2PlatnikPassword"] = "zle";
            Assert.Equal(401, Api.Send("POST", "Import/R2PWorkTimePatternsDefinitions", wrong).Status);
        }
    }
}
