/*
 * Reads work-time schedules from the HR database (KD schema) through SqlClient and from the
 * payroll program through R2PAPI, and shapes them into portal models. GetWorkTimeForEmployees
 * selects employees by synchronization template and can narrow them to those whose calendars
 * changed. It then loads template memberships, own-hour lists and pattern assignments, and hands
 * each assignment to its employees through GetCalendarOwners. GetPatternDefinitions and
 * GetR2PPatternDefinitions return named patterns and time types, DeleteRedundantWorkTime collapses
 * duplicate assignments, and GetR2PWorkTimeForEmployees walks payroll work cards month by month.
 * The payroll methods close their connection whenever OpenConnections returned a non-null value.
 */
using ePracownik_out.Logging;
using ePracownik_out.Models;
using ePracownik_out.R2Platnik;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ePracownik_out.Data
{
    /// <summary>
    /// Czas pracy pracowników w systemie kadrowym i w programie płacowym.
    /// </summary>
    /// <remarks>
    /// KD.SCH_CZAS: typ 1 - wzorzec dnia (jedna zmiana poc-kon, rodzaj czasu pracy), typ 0 - wzorzec
    /// okresowy (cykl wzorców dnia w KD.LISTY), typ -1 - własne godziny jednego dnia (pozycje w
    /// KD.LISTY). KD.INST_SCH_CZAS przypisuje wzorzec do kalendarza: pracownika, szablonu z
    /// KD.KWP_ITEMS albo 0 (wszyscy). czas_utw to czas lokalny jako liczba yyyyMMddHHmmss.
    /// </remarks>
    public class WorkTimeRepository
    {
        /// <summary>
        /// Wzorce okresowe, wzorce dnia i godziny pracy pracowników od startDate (przypisane im
        /// bezpośrednio, przez szablon i globalnie), jeden WorkTimeModel na pracownika.
        /// LastSynchronizationTime zawęża do pracowników, których kalendarze zmieniono później.
        /// </summary>
        public async Task<List<WorkTimeModel>> GetWorkTimeForEmployees(string kipConnectionString, DateTime startDate, DateTime? lastSynchronizationTime, string synchronizationTemplates)
        {
            // The template employees are the whole candidate set; the incremental step below can
            // only shrink it, never add anyone.
            List<int> employees = CommonRepository.GetUsersAccordingToTemplates(kipConnectionString, synchronizationTemplates);
            // A null or DateTime.MinValue last synchronization means a full run, so every template
            // employee is kept.
            if (lastSynchronizationTime.HasValue && lastSynchronizationTime != DateTime.MinValue)
            {
                // czas_utw w KD.INST_SCH_CZAS to liczba yyyyMMddHHmmss (czas lokalny zapisu)
                long timestamp = GetTimestamp(lastSynchronizationTime.Value);
                // Employees whose own calendar assignments changed are combined with those reached
                // through changed templates or the global calendar; duplicates in this list do no
                // harm because Intersect yields distinct values.
                List<int> changed = CommonRepository.GetUsersFromLastChangedPatternInstances(timestamp, kipConnectionString);
                changed.AddRange(GetEmployeesFromChangedSharedCalendars(kipConnectionString, timestamp, employees));
                // Keeps only template employees that also changed, e.g. employees [1, 2, 3] and
                // changed [2, 5, 2] give [2].
                employees = employees.Intersect(changed).ToList();
            }

            // Distinct is required because ToDictionary throws on a duplicate key; each employee
            // starts with an empty model, and these keys also limit who GetCalendarOwners may
            // return.
            var result = employees.Distinct().ToDictionary(e => e, e => new WorkTimeModel());
            // With no employees the method returns before opening a database connection.
            if (result.Count == 0)
            {
                return new List<WorkTimeModel>();
            }

            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                con.Open();
                // Przynależność pracowników do szablonów kalendarza
                List<EmployeePatternModel> templates = new List<EmployeePatternModel>();
                // Template memberships that end on or after startDate are read once and reused for
                // every assignment row in GetCalendarOwners; the 120-second timeout replaces the
                // SqlCommand default of 30 seconds.
                SqlCommand command = new SqlCommand(@"SELECT pracownik, wzorzec, data_poc, data_kon FROM [KD].[KWP_ITEMS] WHERE data_kon >= @StartDate", con);
                command.CommandTimeout = 120;
                command.Parameters.AddWithValue("StartDate", startDate);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        templates.Add(new EmployeePatternModel
                        {
                            EmployeeId = reader.GetInt32(0),
                            PatternId = reader.GetInt32(1),
                            StartDate = reader.GetDateTime(2),
                            FinishDate = reader.GetDateTime(3)
                        });
                    }
                }

                // Godziny pracy harmonogramów dni (typ -1), w kolejności pozycji
                var dayHours = new Dictionary<int, List<(short Poc, short Kon, string Type)>>();
                // Loads hour lines only for own-hour patterns (typ < 0) that have an assignment
                // ending on or after startDate; ORDER BY id_owner, position keeps each pattern's
                // lines in list order, which is the order they are added to Hours every day.
                command = new SqlCommand(@"SELECT l.id_owner, s.poc, s.kon, r.nazwa FROM [KD].[LISTY] l
                    JOIN [KD].[SCH_CZAS] s ON s.id = l.id_elem LEFT JOIN [KD].[RODZAJE_CZASU] r ON r.id = s.rodzaj
                    WHERE l.id_owner IN (SELECT i.wzorzec FROM [KD].[INST_SCH_CZAS] i JOIN [KD].[SCH_CZAS] o ON o.id = i.wzorzec WHERE o.typ < 0 AND i.data_kon >= @StartDate)
                    ORDER BY l.id_owner, l.position", con);
                command.CommandTimeout = 120;
                command.Parameters.AddWithValue("StartDate", startDate);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The first row of a pattern creates its list; later rows of the same
                        // owner append to it.
                        if (!dayHours.TryGetValue(reader.GetInt32(0), out var hours))
                        {
                            dayHours[reader.GetInt32(0)] = hours = new List<(short, short, string)>();
                        }
                        // The time type comes through a LEFT JOIN, so a missing RODZAJE_CZASU row
                        // gives null instead of failing GetString.
                        hours.Add((reader.GetInt16(1), reader.GetInt16(2), reader.IsDBNull(3) ? null : reader.GetString(3)));
                    }
                }

                // Assignments come ordered by start date and then priority, so each model's lists
                // receive entries in that order; priority is only passed on, not resolved, here.
                command = new SqlCommand(@"SELECT i.wzorzec, i.kalendarz, i.priorytet, i.offset, i.data_poc, i.data_kon, s.typ
                    FROM [KD].[INST_SCH_CZAS] i JOIN [KD].[SCH_CZAS] s ON s.id = i.wzorzec
                    WHERE i.data_kon >= @StartDate ORDER BY i.data_poc, i.priorytet", con);
                command.CommandTimeout = 120;
                command.Parameters.AddWithValue("StartDate", startDate);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int pattern = reader.GetInt32(0);
                        int calendar = reader.GetInt32(1);
                        // GetValue with Convert does not depend on the exact integer column type,
                        // whereas the typed getters throw on a type mismatch.
                        int priority = Convert.ToInt32(reader.GetValue(2));
                        // Only periodic assignments use this raw offset, through GetPatternOffset;
                        // day and own-hour assignments ignore it.
                        int offset = reader.GetInt16(3);
                        DateTime from = reader.GetDateTime(4);
                        DateTime to = reader.GetDateTime(5);
                        // The pattern's typ from SCH_CZAS picks the branch below: positive for a
                        // day pattern, zero for a periodic one, negative for own hours.
                        int typ = reader.GetInt32(6);

                        // One assignment can reach several employees: everyone for calendar 0, the
                        // employee whose id equals the calendar, and template members with the
                        // period clipped to their membership.
                        foreach (EmployeePatternModel target in GetCalendarOwners(calendar, from, to, result.Keys, templates))
                        {
                            // The lookup cannot miss, because GetCalendarOwners returns only ids
                            // taken from result.Keys.
                            WorkTimeModel model = result[target.EmployeeId];
                            if (typ > 0)
                            {
                                // Start and finish dates come from the target, so for template
                                // members they are the clipped period and not the assignment's own
                                // dates.
                                model.DayPatterns.Add(new WorkTimeDayPattern { EmployeeId = target.EmployeeId, PatternId = pattern, PatternStartDate = target.StartDate, PatternFinishDate = target.FinishDate, Priority = priority });
                            }
                            else if (typ == 0)
                            {
                                // The offset is stored in the portal encoding produced by
                                // GetPatternOffset, not as read from the database.
                                model.PeriodicPatterns.Add(new WorkTimePeriodicPattern { EmployeeId = target.EmployeeId, PatternId = pattern, PatternStartDate = target.StartDate, PatternFinishDate = target.FinishDate, Offset = GetPatternOffset(offset), Priority = priority });
                            }
                            else if (dayHours.TryGetValue(pattern, out var hours))
                            {
                                // Days run from the later of the target start and startDate.Date
                                // through FinishDate inclusive, so an assignment that began
                                // earlier yields hours only from startDate's day on; every hour
                                // line of the pattern is repeated on each day.
                                for (DateTime day = target.StartDate < startDate.Date ? startDate.Date : target.StartDate; day <= target.FinishDate; day = day.AddDays(1))
                                {
                                    foreach (var h in hours)
                                    {
                                        // Koniec wcześniejszy niż początek - praca do następnego dnia
                                        model.Hours.Add(new WorkTimeHour
                                        {
                                            EmployeeId = target.EmployeeId,
                                            Day = day,
                                            StartTime = day + CommonRepository.GetTimeFromInteger(h.Poc, false),
                                            FinishTime = day.AddDays(h.Kon < h.Poc ? 1 : 0) + CommonRepository.GetTimeFromInteger(h.Kon, false),
                                            WorkTimeType = h.Type
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Employees for whom nothing was added are dropped, and the rest are returned in
            // ascending employee id order.
            return result.Where(r => r.Value.PeriodicPatterns.Count + r.Value.DayPatterns.Count + r.Value.Hours.Count > 0)
                .OrderBy(r => r.Key).Select(r => r.Value).ToList();
        }

        /// <summary>
        /// Definicje: nazwane wzorce dnia i okresowe z KD.SCH_CZAS (cykle z KD.LISTY) oraz rodzaje
        /// czasu pracy. LastSynchronizationTime zawęża wzorce do zmienionych później.
        /// </summary>
        public async Task<WorkTimeDefinitionModel> GetPatternDefinitions(string kipConnectionString, DateTime? lastSynchronizationTime)
        {
            // The time is taken before reading, so a pattern saved while the queries run has a
            // czas_utw later than this value.
            WorkTimeDefinitionModel result = new WorkTimeDefinitionModel { LastSynchronizationTime = DateTime.Now };
            // The same rule as in GetWorkTimeForEmployees applies: null or MinValue loads every
            // named pattern.
            bool incremental = lastSynchronizationTime.HasValue && lastSynchronizationTime != DateTime.MinValue;
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                con.Open();
                // Unnamed patterns are excluded; the czas_utw filter is appended only in
                // incremental mode, and its parameter is bound only in that case below.
                SqlCommand command = new SqlCommand(@"SELECT s.id, s.typ, s.poc, s.kon, s.nazwa, r.nazwa FROM [KD].[SCH_CZAS] s
                    LEFT JOIN [KD].[RODZAJE_CZASU] r ON r.id = s.rodzaj WHERE s.nazwa IS NOT NULL"
                    + (incremental ? " AND s.czas_utw > @Timestamp" : "") + " ORDER BY s.id", con);
                command.CommandTimeout = 120;
                if (incremental)
                {
                    command.Parameters.AddWithValue("Timestamp", GetTimestamp(lastSynchronizationTime.Value));
                }
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Positive typ means a day pattern; negative types (own hours) are ignored
                        // here.
                        if (reader.GetInt32(1) > 0)
                        {
                            // Equal start and end values are read as a day without working hours,
                            // so IsWorkingDay is false.
                            short poc = reader.GetInt16(2), kon = reader.GetInt16(3);
                            result.DayPatterns.Add(new WorkTimeDayPatternDefinition
                            {
                                Id = reader.GetInt32(0),
                                Name = reader.GetString(4),
                                IsWorkingDay = poc != kon,
                                StartTime = CommonRepository.GetTimeFromInteger(poc, false),
                                FinishTime = CommonRepository.GetTimeFromInteger(kon, false),
                                WorkTimeType = reader.IsDBNull(5) ? null : reader.GetString(5)
                            });
                        }
                        else if (reader.GetInt32(1) == 0)
                        {
                            result.PeriodicPatterns.Add(new WorkTimePeriodicPatternDefinition { Id = reader.GetInt32(0), Name = reader.GetString(4) });
                        }
                    }
                }

                // Cycle items are read for all named periodic patterns regardless of the
                // timestamp; ORDER BY position keeps each cycle in order.
                command = new SqlCommand(@"SELECT l.id_owner, l.id_elem FROM [KD].[LISTY] l JOIN [KD].[SCH_CZAS] s ON s.id = l.id_owner
                    WHERE s.typ = 0 AND s.nazwa IS NOT NULL ORDER BY l.id_owner, l.position", con);
                command.CommandTimeout = 120;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Items whose owner was not loaded above, such as unchanged patterns in
                        // incremental mode, are dropped because FirstOrDefault returns null.
                        result.PeriodicPatterns.FirstOrDefault(p => p.Id == reader.GetInt32(0))?.DayPatternIds.Add(reader.GetInt32(1));
                    }
                }

                // Time types are always returned in full, even in incremental mode.
                command = new SqlCommand(@"SELECT id, nazwa FROM [KD].[RODZAJE_CZASU] ORDER BY id", con);
                command.CommandTimeout = 120;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.WorkTimeTypes.Add(new WorkTimeTypeDefinition { Id = reader.GetInt32(0), Name = reader.GetString(1) });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Usuwa nadmiarowe przypisania wzorców: w tym samym kalendarzu i okresie zostaje tylko
        /// przypisanie, które wygrywa (najwyższy priorytet, potem najnowsze), pozostałe nigdy nie
        /// są używane. Zwraca usunięte grupy.
        /// </summary>
        public List<RedundantWorkTimeModel> DeleteRedundantWorkTime(string kipConnectionString)
        {
            List<RedundantWorkTimeModel> redundant = new List<RedundantWorkTimeModel>();
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                con.Open();
                // Only assignments with the same calendar and exactly the same start and end dates
                // form a group; overlapping but different periods are left alone.
                SqlCommand command = new SqlCommand(@"SELECT kalendarz, data_poc, data_kon, count(*) AS count FROM [KD].[INST_SCH_CZAS]
                    GROUP BY kalendarz, data_poc, data_kon HAVING count(*) > 1", con);
                command.CommandTimeout = 120;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // IloscWzorcow is the group size; the log below reports one less as
                        // deleted.
                        redundant.Add(new RedundantWorkTimeModel { Kalendarz = reader.GetInt32(0), Data_poc = reader.GetDateTime(1), Data_kon = reader.GetDateTime(2), IloscWzorcow = reader.GetInt32(3) });
                    }
                }

                foreach (RedundantWorkTimeModel item in redundant)
                {
                    // Holds the first five selected columns (wzorzec, priorytet, data_utw, offset,
                    // czas_utw), which GetValues fills in column order up to the array length.
                    object[] kept = new object[5];
                    // The winner has the highest priority, and ties are broken by the latest
                    // czas_utw; the LEFT JOIN reads poc and kon only for the returned model.
                    command = new SqlCommand(@"SELECT TOP 1 i.wzorzec, i.priorytet, i.data_utw, i.offset, i.czas_utw, s.poc, s.kon FROM [KD].[INST_SCH_CZAS] i
                        LEFT JOIN [KD].[SCH_CZAS] s ON s.id = i.wzorzec
                        WHERE i.kalendarz = @Kalendarz AND i.data_poc = @DataPoc AND i.data_kon = @DataKon ORDER BY i.priorytet DESC, i.czas_utw DESC", con);
                    command.CommandTimeout = 120;
                    command.Parameters.AddWithValue("Kalendarz", item.Kalendarz);
                    command.Parameters.AddWithValue("DataPoc", item.Data_poc);
                    command.Parameters.AddWithValue("DataKon", item.Data_kon);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // A group that has vanished since the grouping query is skipped, yet it
                        // stays in the returned list.
                        if (!reader.Read())
                        {
                            continue;
                        }
                        reader.GetValues(kept);
                        item.Wzorzec = reader.GetInt32(0);
                        // A missing pattern row gives 0 for both times.
                        item.Poc = reader.IsDBNull(5) ? 0 : reader.GetInt16(5);
                        item.Kon = reader.IsDBNull(6) ? 0 : reader.GetInt16(6);
                    }

                    // Usunięcie całej grupy i ponowny zapis wygrywającego przypisania
                    command.CommandText = @"DELETE FROM [KD].[INST_SCH_CZAS] WHERE kalendarz = @Kalendarz AND data_poc = @DataPoc AND data_kon = @DataKon;
                        INSERT INTO [KD].[INST_SCH_CZAS] (wzorzec, kalendarz, priorytet, data_utw, offset, data_poc, data_kon, czas_utw)
                        VALUES (@Wzorzec, @Kalendarz, @Priorytet, @DataUtw, @Offset, @DataPoc, @DataKon, @CzasUtw)";
                    // The reused command still holds the Kalendarz, DataPoc and DataKon
                    // parameters, so only the kept values are added.
                    command.Parameters.AddWithValue("Wzorzec", kept[0]);
                    command.Parameters.AddWithValue("Priorytet", kept[1]);
                    command.Parameters.AddWithValue("DataUtw", kept[2]);
                    command.Parameters.AddWithValue("Offset", kept[3]);
                    command.Parameters.AddWithValue("CzasUtw", kept[4]);
                    // For a group of three, the batch deletes three rows and inserts one, and the
                    // log reports two removed.
                    command.ExecuteNonQuery();
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.INFO,
                        $"DeleteRedundantWorkTime: kalendarz {item.Kalendarz}, {item.Data_poc:yyyy-MM-dd} - {item.Data_kon:yyyy-MM-dd}, pozostaje wzorzec {item.Wzorzec}, usunięto {item.IloscWzorcow - 1}");
                }
            }
            return redundant;
        }

        /// <summary>
        /// Dni kart pracy pracowników od StartDate do FinishDate: rodzaj dnia i czas w minutach
        /// (GetKPDay) oraz godziny z harmonogramu czasu pracy. Dni o tych samych wartościach są
        /// zgrupowane, jak w R2PUpdateWorkTimeModel.WorkTimeCollection.
        /// </summary>
        public async Task<(List<R2PWorkTime>, HttpStatusCode)> GetR2PWorkTimeForEmployees(R2PWorkTimePatternInstanceModel connectionParams)
        {
            // The result is read as three states: true means connected, while false and null mean
            // not connected; only a non-null result leads to CloseConnections in finally.
            bool? connection = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip);
            try
            {
                // Both false and null give Unauthorized, and the finally block still runs.
                if (connection != true)
                {
                    return (null, HttpStatusCode.Unauthorized);
                }
                StringBuilder buf = new StringBuilder(16384);
                int employeeTable = R2PAPI.OpenTableEx("PRACOWNICY", false, "");
                int workTimeTable = R2PAPI.OpenTable("KARTA PRACY", false);
                // A zero handle means the table did not open; the buffer receives the payroll
                // error text for the log.
                if (employeeTable == 0 || workTimeTable == 0)
                {
                    R2PAPI.GetLastError(buf);
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PWorkTimeForEmployees [R2PAPI.OpenTable(PRACOWNICY, KARTA PRACY)]");
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                    return (null, HttpStatusCode.BadRequest);
                }

                List<int> employees = new List<int>();
                // Master-detail linking is off while every employee id is collected and is
                // switched back on before the per-employee loop.
                R2PAPI.TableDisableMasterDetail(employeeTable, true);
                R2PAPI.TableFirst(employeeTable);
                while (!R2PAPI.TableEOF(employeeTable))
                {
                    employees.Add(R2PAPI.GetTableFieldAsInteger(employeeTable, "X_I"));
                    R2PAPI.TableNext(employeeTable);
                }
                R2PAPI.TableDisableMasterDetail(employeeTable, false);

                // The holiday day type is the key named "Święto"; without such an entry
                // FirstOrDefault gives key 0, and days of type 0 are flagged as holidays.
                int holiday = R2HRComponentsHelper.WorkTimeDayPatternsForNominalWorkTime.FirstOrDefault(x => x.Value.Item1 == "Święto").Key;
                // If this table does not open, the handle is 0 and every day gets null start and
                // end times.
                int workHoursTable = R2PAPI.OpenTable("HARMONOGRAM CZASU PRACY", false);
                List<R2PWorkTime> result = new List<R2PWorkTime>();
                foreach (int employeeId in employees)
                {
                    // Locating sets the current PRACOWNICY record before the month loop; an
                    // employee that cannot be located is skipped.
                    if (!R2PAPI.TableLocate(employeeTable, "X_I", employeeId, false))
                    {
                        continue;
                    }
                    List<R2PWorkTimeDays> days = new List<R2PWorkTimeDays>();
                    // Months start at the first of StartDate's month, e.g. a start on the 15th
                    // begins the month loop on the 1st, while the day loop below begins on the
                    // 15th.
                    for (DateTime month = new DateTime(connectionParams.StartDate.Year, connectionParams.StartDate.Month, 1); month <= connectionParams.FinishDate; month = month.AddMonths(1))
                    {
                        // A month with no work card for this year and month is skipped.
                        if (!R2PAPI.TableLocate(workTimeTable, "ROK;MIESIAC", $"{month.Year};{month.Month}", false))
                        {
                            continue;
                        }
                        // Called once per month, before the day loop reads that month's days
                        // through GetKPDay.
                        R2PAPI.GetKartaPracy(month.Year, month.Month, IntPtr.Zero);
                        // Days are clipped to the current month and to FinishDate, and only the
                        // first month is clipped by StartDate.
                        for (DateTime day = month < connectionParams.StartDate.Date ? connectionParams.StartDate.Date : month; day < month.AddMonths(1) && day <= connectionParams.FinishDate; day = day.AddDays(1))
                        {
                            // GetKPDay ustawia bieżący dzień karty, harmonogram pokazuje jego godziny
                            int dayPattern = R2PAPI.GetKPDay(0, day.Day, 1);
                            // The third argument picks the value: 1 reads the day type and 3 reads
                            // the minutes.
                            int minutes = R2PAPI.GetKPDay(0, day.Day, 3);
                            bool hasClock = false;
                            DateTime start = DateTime.MinValue, end = DateTime.MinValue;
                            if (workHoursTable != 0)
                            {
                                // Only the first schedule row is read for the day.
                                R2PAPI.TableFirst(workHoursTable);
                                if (!R2PAPI.TableEOF(workHoursTable))
                                {
                                    start = R2PAPI.GetTableFieldAsDate(workHoursTable, "GWE");
                                    end = R2PAPI.GetTableFieldAsDate(workHoursTable, "GWY");
                                    // The payroll maximum date marks a missing time, so clock
                                    // times are kept only when both entry and exit are real.
                                    hasClock = start != R2PAPICommon.GetMaxR2DateValue() && end != R2PAPICommon.GetMaxR2DateValue();
                                }
                            }
                            days.Add(new R2PWorkTimeDays
                            {
                                Dates = { day },
                                IsHoliday = dayPattern == holiday,
                                StartTime = hasClock ? start.TimeOfDay : (TimeSpan?)null,
                                EndTime = hasClock ? end.TimeOfDay : (TimeSpan?)null,
                                DayPattern = dayPattern,
                                Minutes = minutes
                            });
                        }
                    }
                    // Employees without any work-card day in the range are left out of the result.
                    if (days.Count > 0)
                    {
                        result.Add(new R2PWorkTime
                        {
                            ForeignId = employeeId,
                            Hours = days.GroupBy(d => new { d.IsHoliday, d.StartTime, d.EndTime, d.DayPattern, d.Minutes })
                                .Select(g => (R2PWorkTimeHours)new R2PWorkTimeDays { Dates = g.SelectMany(d => d.Dates).ToList(), IsHoliday = g.Key.IsHoliday, StartTime = g.Key.StartTime, EndTime = g.Key.EndTime, DayPattern = g.Key.DayPattern, Minutes = g.Key.Minutes })
                                .ToList()
                        });
                    }
                }
                return (result, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as InternalServerError; the finally block
                // still closes the connection.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PWorkTimeForEmployees (exception)");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return (null, HttpStatusCode.InternalServerError);
            }
            finally
            {
                if (connection != null)
                {
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                }
            }
        }

        /// <summary>
        /// Definicje programu płacowego: rodzaje dni karty pracy jako wzorce dnia i rodzaje czasu
        /// pracy. Połączenie sprawdza dane logowania i firmę.
        /// </summary>
        public async Task<(WorkTimeDefinitionModel, HttpStatusCode)> GetR2PPatternDefinitions(R2PWorkTimePatternDefinitionModel connectionParams)
        {
            // The connection only checks the login and company and is closed right away.
            bool? connection = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser, connectionParams.R2PlatnikPassword, connectionParams.R2PlatnikConfigPath, connectionParams.Nip);
            if (connection != null)
            {
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
            }
            if (connection != true)
            {
                return (null, HttpStatusCode.Unauthorized);
            }
            // The lists come from the static helper dictionaries sorted by key, not from the
            // payroll connection: Item1 is the name, Item2 the working-day flag and Item3 the
            // colour.
            return (new WorkTimeDefinitionModel
            {
                LastSynchronizationTime = DateTime.Now,
                DayPatterns = R2HRComponentsHelper.WorkTimeDayPatternsForNominalWorkTime.OrderBy(p => p.Key)
                    .Select(p => new WorkTimeDayPatternDefinition { Id = p.Key, Name = p.Value.Item1, IsWorkingDay = p.Value.Item2, Color = p.Value.Item3 }).ToList(),
                WorkTimeTypes = R2HRComponentsHelper.WorkTimeTypes.OrderBy(t => t.Key)
                    .Select(t => new WorkTimeTypeDefinition { Id = t.Key, Name = t.Value.Item1 }).ToList()
            }, HttpStatusCode.OK);
        }

        /// <summary>
        /// Czas jako liczba yyyyMMddHHmmss, w tej postaci zapisany w KD.INST_SCH_CZAS.czas_utw.
        /// </summary>
        private static long GetTimestamp(DateTime time) => long.Parse(time.ToString("yyyyMMddHHmmss"));

        /// <summary>
        /// Pracownicy, których szablon kalendarza (KD.KWP_ITEMS) albo kalendarz globalny (0)
        /// zmieniono po timestamp.
        /// </summary>
        private List<int> GetEmployeesFromChangedSharedCalendars(string kipConnectionString, long timestamp, List<int> employees)
        {
            // Assignments newer than the timestamp are joined to template memberships through the
            // calendar id; a calendar that is not a template gives a null employee.
            List<int> results = new List<int>();
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                SqlCommand command = new SqlCommand(@"SELECT DISTINCT i.kalendarz, k.pracownik FROM [KD].[INST_SCH_CZAS] i
                    LEFT JOIN [KD].[KWP_ITEMS] k ON k.wzorzec = i.kalendarz WHERE i.czas_utw > @Timestamp", con);
                command.CommandTimeout = 120;
                command.Parameters.AddWithValue("Timestamp", timestamp);
                con.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A changed global calendar (0) affects every candidate, so a copy of the
                        // whole list is returned at once.
                        if (reader.GetInt32(0) == 0)
                        {
                            return employees.ToList();
                        }
                        // Rows without a matching template member add nothing.
                        if (!reader.IsDBNull(1))
                        {
                            results.Add(reader.GetInt32(1));
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Pracownicy, których dotyczy przypisanie wzorca do kalendarza, z okresem zawężonym do
        /// przynależności do szablonu.
        /// </summary>
        private IEnumerable<EmployeePatternModel> GetCalendarOwners(int calendar, DateTime from, DateTime to, IEnumerable<int> employees, List<EmployeePatternModel> templates)
        {
            // The global calendar and an employee's own calendar both cover the full assignment
            // period.
            foreach (int employee in employees)
            {
                if (calendar == 0 || calendar == employee)
                {
                    yield return new EmployeePatternModel { EmployeeId = employee, PatternId = calendar, StartDate = from, FinishDate = to };
                }
            }
            // Template members count only for a non-zero calendar and only if they are among the
            // selected employees.
            foreach (EmployeePatternModel t in templates.Where(t => t.PatternId == calendar && calendar != 0 && employees.Contains(t.EmployeeId)))
            {
                // The period is the overlap of the assignment and the membership, e.g. days 1–31
                // and 10–40 give 10–31; disjoint periods yield nothing.
                DateTime start = t.StartDate > from ? t.StartDate : from;
                DateTime finish = t.FinishDate < to ? t.FinishDate : to;
                if (start <= finish)
                {
                    yield return new EmployeePatternModel { EmployeeId = t.EmployeeId, PatternId = calendar, StartDate = start, FinishDate = finish };
                }
            }
        }

        /// <summary>
        /// Przesunięcie z bazy ((dzień tygodnia &lt;&lt; 8) | dni wstecz od data_poc) jako kod
        /// portalu: (dzień tygodnia &lt;&lt; 8) | (7 - dzień tygodnia), np. 262 - poniedziałek;
        /// 0 - pierwszy dzień okresu.
        /// </summary>
        private static int GetPatternOffset(int offset)
        {
            // The high byte holds the day of the week, and the low byte (days back) is discarded.
            int weekDay = offset >> 8;
            // Days 1–7 map to (day << 8) | (7 - day), e.g. raw 259 gives day 1 and 256 | 6 = 262;
            // zero, negative or larger values give 0.
            return weekDay >= 1 && weekDay <= 7 ? (weekDay << 8) | (7 - weekDay) : 0;
        }
    }
}
