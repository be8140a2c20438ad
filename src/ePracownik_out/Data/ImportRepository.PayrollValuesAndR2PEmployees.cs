/*
 * Builds two import data sets: payroll values read from a SQL Server database, and employees with
 * their groups read through R2PAPI. GetPayrollValues picks its queries from the configured payroll
 * type. One branch reads task payroll rows and time-registry rows. The other reads one table per
 * template name and gets each row's start and end time from GetWorkTimeInHours, which works
 * through GetTemplatesListForEmployee, GetNumberOfDayFromSchema and GetTimeFromInteger.
 * GetR2PEmployees opens the R2PAPI connection and walks the employee table twice to fill
 * ImportModel records. It returns users and groups with an HTTP status, and every return path
 * closes the connections first.
 */
using ePracownik_out.Helpers;
using ePracownik_out.Logging;
using ePracownik_out.Models;
using ePracownik_out.R2Platnik;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ePracownik_out.Data
{
    public partial class ImportRepository
    {
        #region PRIVATE METHODS

        /// <summary>
        /// Resolves the shift start and end for one employee on one day. Both outputs stay null
        /// when no schedule covers the day, when the chosen template id is not positive, or when no
        /// list position matches.
        /// </summary>
        private void GetWorkTimeInHours(int employeeId, DateTime currentDay, string kipConnectionString, out DateTime? startHour, out DateTime? endHour)
        {
            // Outputs are set first so every early return leaves them null.
            startHour = null;
            endHour = null;

            // This connection is separate from any connection the caller holds open. The caller
            // may still be reading from its own connection while this method runs.
            using (SqlConnection productionConnection = new SqlConnection(kipConnectionString))
            {
                //data_poc jest użyte zamiast pola data ponieważ w polu data może zostać zapisana wartość z właściwej niewłaściwego dnia ze względu na UTC offset serwera
                string query = $@"SET DATEFORMAT ymd;SELECT TOP 1 wzorzec, kalendarz, priorytet, data_utw, offset, data_poc FROM [KD].[INST_SCH_CZAS]
                    WHERE (kalendarz = @EmployeeId OR kalendarz iN ({GetTemplatesListForEmployee(employeeId, currentDay, currentDay, kipConnectionString)}) OR kalendarz = 0)
                    AND data_poc <= @StartDate AND data_kon >= @EndDate ORDER BY priorytet DESC, czas_utw DESC";
                // The template list is put into the SQL text and is never empty, because
                // GetTemplatesListForEmployee returns "-1" when it finds nothing. Among rows
                // covering the day, the highest priorytet wins, and the newest czas_utw breaks
                // ties.
                SqlCommand productionCommand = new SqlCommand(query, productionConnection);
                productionCommand.CommandTimeout = 120;
                productionCommand.Parameters.AddWithValue("StartDate", currentDay);
                productionCommand.Parameters.AddWithValue("EndDate", currentDay);
                productionCommand.Parameters.AddWithValue("EmployeeId", employeeId);
                productionConnection.Open();
                // The -1 default also skips the schedule lookup below when the first column holds
                // a non-positive value.
                int id_elem = -1;
                short offset = 0;
                DateTime data_poc = DateTime.MinValue;
                using (SqlDataReader reader = productionCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // The wzorzec column becomes the id used in SCH_CZAS and in
                        // LISTY.id_owner. offset and data_poc are kept for the cycle-day
                        // calculation.
                        id_elem = reader.GetInt32(0);
                        offset = reader.GetInt16(4);
                        data_poc = reader.GetDateTime(5);
                    }
                    else
                    {
                        // No covering schedule, so the method leaves with both outputs null.
                        return;
                    }
                }
                // Only a positive template id leads to a schedule lookup.
                if (id_elem > 0)
                {
                    query = @"SELECT id, typ, poc, kon FROM [KD].[SCH_CZAS] WHERE id = @Id";
                    productionCommand = new SqlCommand(query, productionConnection);
                    productionCommand.CommandTimeout = 120;
                    productionCommand.Parameters.Clear();
                    productionCommand.Parameters.AddWithValue("Id", id_elem);
                    int typ = -1;
                    short poc = 0;
                    short kon = 0;
                    // The connection opened above is normally still open. This check only reopens
                    // it if it has closed.
                    if (productionConnection.State != System.Data.ConnectionState.Open)
                    {
                        productionConnection.Open();
                    }
                    using (SqlDataReader reader = productionCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            typ = reader.GetInt32(1);
                            poc = reader.GetInt16(2);
                            kon = reader.GetInt16(3);
                        }
                    }
                    // A positive typ means the schedule row holds the day's hours directly in poc
                    // and kon.
                    if (typ > 0)
                    {
                        // poc and kon are packed times that GetTimeFromInteger decodes.
                        startHour = GetTimeFromInteger(currentDay, poc);
                        endHour = GetTimeFromInteger(currentDay, kon);
                    }
                    else
                    {
                        //pobranie długości okresu rozliczeniowego
                        query = @"SELECT count (*) AS count FROM KD.LISTY WHERE id_owner = @Id";
                        // This new command carries only @Id. The position query below reuses it,
                        // so @Id must stay set.
                        productionCommand = new SqlCommand(query, productionConnection);
                        productionCommand.CommandTimeout = 120;
                        productionCommand.Parameters.Clear();
                        productionCommand.Parameters.AddWithValue("Id", id_elem);
                        int count = 0;
                        int dayFromSchema = 0;
                        if (productionConnection.State != System.Data.ConnectionState.Open)
                        {
                            productionConnection.Open();
                        }
                        using (SqlDataReader reader = productionCommand.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // The number of list positions is the length of the cycle.
                                count = reader.GetInt32(0);
                                // If the count query returns no row or the cycle is empty,
                                // dayFromSchema stays 0 and the position lookup below then finds
                                // nothing, so the outputs stay null.
                                if (count > 0)
                                    dayFromSchema = GetNumberOfDayFromSchema(offset, data_poc, currentDay, count);
                            }
                        }
                        // The same command object is reused, and its @Id parameter is kept. Only
                        // @Position is added.
                        query = @"SELECT poc, kon FROM KD.SCH_CZAS WHERE id = (SELECT TOP 1 id_elem FROM KD.LISTY WHERE id_owner = @Id AND position = @Position)";
                        productionCommand.CommandText = query;
                        // A position of 0 comes from an empty cycle, and it is sent like any other
                        // value.
                        productionCommand.Parameters.AddWithValue("Position", dayFromSchema);
                        using (SqlDataReader dr = productionCommand.ExecuteReader())
                        {
                            // With no matching list element the outputs remain null, and the
                            // caller treats that as a row to skip.
                            if (dr.Read())
                            {
                                startHour = GetTimeFromInteger(currentDay, dr.GetInt16(0));
                                endHour = GetTimeFromInteger(currentDay, dr.GetInt16(1));
                            }
                        }
                    }
                }
            }
            // A shift that ends before it starts runs past midnight. For example, 22:00 to 06:00
            // becomes 22:00 to 06:00 on the next day.
            if (startHour.HasValue && endHour.HasValue && startHour > endHour)
            {
                endHour = endHour.Value.AddDays(1);
            }
        }

        /// <summary>
        /// Returns the 1-based position of actualDay inside a cycle of count days. The cycle's
        /// start is taken as data_poc moved back by (offset % 256) days. For example, offset 3 puts
        /// the start 3 days before data_poc. If actualDay is 9 days after that start and count is
        /// 7, then multiple is 1 and the result is 9 - 7 + 1 = 3.
        /// </summary>
        private int GetNumberOfDayFromSchema(int offset, DateTime data_poc, DateTime actualDay, int count)
        {
            // Only the remainder modulo 256 of offset is used as the day shift.
            short days = (short)(offset % 256);
            var differenceInDate = new TimeSpan(days, 0, 0, 0);
            var startDay = data_poc - differenceInDate;
            differenceInDate = actualDay - startDay;
            // Integer division counts full cycles. When the difference is negative, the division
            // gives 0 or a negative number, and the result can fall to 0 or below.
            var multiple = differenceInDate.Days / count;
            // Both branches give the same value when multiple is 0. The result is always the
            // difference modulo count plus one for non-negative differences.
            return multiple == 0 ? differenceInDate.Days+1 : differenceInDate.Days-(multiple*count) + 1;
        }

        /// <summary>
        /// Turns a packed time into a date-time on actualDay. Values of 256 and above are hours *
        /// 256 + minutes. Smaller values are taken as minutes.
        /// </summary>
        private DateTime GetTimeFromInteger(DateTime actualDay, int time)
        {
            if (time < 256)
            {
                // For example, 90 becomes 01:30. The general branch would give the same result
                // here, since h would be 0.
                TimeSpan hours = new TimeSpan(0, time, 0);
                return actualDay + hours;
            }
            else
            {
                // For example, 2060 gives h = 8 and m = 2060 - 2048 = 12, which is 08:12.
                int h = time / 256;
                int m = time - (h * 256);
                TimeSpan parsedTime = new TimeSpan(h, m, 0);
                return actualDay + parsedTime;
            }
        }

        /// <summary>
        /// Returns the distinct wzorzec values assigned to the employee over the whole date range,
        /// joined with commas, for use inside a SQL IN list.
        /// </summary>
        private string GetTemplatesListForEmployee(int employeeId, DateTime startDate, DateTime endDate, string kipConnectionString)
        {
            using (SqlConnection connection = new SqlConnection(kipConnectionString))
            {
                SqlCommand command =
                                new SqlCommand(@"SET DATEFORMAT ymd;select distinct wzorzec from KD.KWP_ITEMS where data_poc <= @StartDate AND data_kon >= @EndDate AND pracownik = @EmployeeId", connection);
                command.Parameters.AddWithValue("StartDate", startDate);
                command.Parameters.AddWithValue("EndDate", endDate);
                command.Parameters.AddWithValue("EmployeeId", employeeId);
                connection.Open();
                // Each value's ToString text is added with a trailing comma, and the last comma is
                // trimmed below.
                SqlDataReader reader = command.ExecuteReader();
                string ids = string.Empty;
                while (reader.Read())
                {
                    ids = ids + reader["wzorzec"].ToString() + ",";
                }
                reader.Close();
                if (ids.EndsWith(","))
                {
                    ids = ids.Remove(ids.Length - 1, 1);
                }
                // "-1" keeps the caller's IN (...) clause valid when the employee has no assigned
                // templates. An empty IN list is a SQL syntax error.
                if (ids.Length > 0)
                {
                    return ids;
                }
                else
                {
                    return "-1";
                }
            }
        }

        #endregion PRIVATE METHODS

        #region PUBLIC METHODS

        /// <summary>
        /// Runs on a task from Task.Factory. It returns payroll values whose dates fall strictly
        /// between startDate and finishDate, with zero values removed and the list sorted by
        /// templateName. With lastSynchronizationTime set, only rows modified at or after that time
        /// are read. Rows stamped exactly at that time are marked create, and later rows are marked
        /// update.
        /// </summary>
        public async Task<List<PayrollValueModel>> GetPayrollValues(string kipConnectionString, DateTime startDate, DateTime finishDate, DateTime? lastSynchronizationTime, string synchronizationTemplates)
        {
            return await Task<List<PayrollValueModel>>.Factory.StartNew(() =>
            {
                // If settings are null, or the payroll type matches neither flag, no query runs
                // and the result is an empty list.
                var payrollClass = WebAPIConfig.settings != null && WebAPIConfig.settings.payrollType == Settings.PayrollType.Symfonia_Classes;
                var payrollLogic = WebAPIConfig.settings != null && WebAPIConfig.settings.payrollType == Settings.PayrollType.Symfonia_Logic;

                // Both branches add to this one list, and the filtering and sorting at the end
                // apply to all of it.
                List<PayrollValueModel> payrollValues = new List<PayrollValueModel>();
                using (SqlConnection productionConnection = new SqlConnection(kipConnectionString))
                {
                    productionConnection.Open();
                    string query;
                    // The classes branch reads task payroll rows first and time-registry rows
                    // second, on one connection.
                    if (payrollClass)
                    {
                        // A full load reads every task that started after startDate and ended
                        // before finishDate.
                        if (!lastSynchronizationTime.HasValue)
                        {
                            query = @"SET DATEFORMAT YMD; 
                            SELECT [Task].[czas_rozp], 
                                   [Task].[czas_zak], 
                                   [Task].[operacja],
                                   [Task].[wzorzec],
                                   [TaskPayrollValue].[id_normy],
                                   [TaskPayrollValue].[ilosc],
                                   [TaskPayrollValue].[data_mod], 
                                   [TaskPayrollValue].[czy_niji]
                            FROM KD.StanZlecenia AS [Task]
                            INNER JOIN KD.ZlecLisPlace AS [TaskPayrollValue] ON [Task].id = [TaskPayrollValue].[id_stanZlecenia]
                            WHERE [Task].[czas_rozp] > @StartDate AND [Task].[czas_zak] < @FinishDate"
                                           + " ORDER BY [Task].[czas_rozp]";
                        }
                        else
                        {
                            // The UNION ALL splits rows stamped exactly at the last sync time from
                            // rows modified after it. The action mapping below tells the two apart
                            // by the same timestamp.
                            query = @"SET DATEFORMAT YMD; 
                            SELECT  [Task].[czas_rozp], 
                                         [Task].[czas_zak], 
                                         [Task].[operacja],
                                         [Task].[wzorzec],
                                         [TaskPayrollValue].[id_normy],
                                         [TaskPayrollValue].[ilosc],
                                         [TaskPayrollValue].[data_mod],
                                         [TaskPayrollValue].[czy_niji]
                               FROM KD.StanZlecenia AS [Task]
                               INNER JOIN KD.ZlecLisPlace AS [TaskPayrollValue] ON [Task].id = [TaskPayrollValue].[id_stanZlecenia]
                               WHERE [TaskPayrollValue].[data_mod] = @LastSynchronizationTime AND [Task].[czas_rozp] > @StartDate AND [Task].[czas_zak] < @FinishDate" +
                               @" UNION ALL
                               SELECT  [Task].[czas_rozp], 
                                        [Task].[czas_zak], 
                                        [Task].[operacja],
                                        [Task].[wzorzec],
                                        [TaskPayrollValue].[id_normy],
                                        [TaskPayrollValue].[ilosc],
                            	        [TaskPayrollValue].[data_mod],
                                        [TaskPayrollValue].[czy_niji]
                                FROM KD.StanZlecenia AS [Task]
                               INNER JOIN KD.ZlecLisPlace AS [TaskPayrollValue] ON [Task].id = [TaskPayrollValue].[id_stanZlecenia]
                               WHERE [TaskPayrollValue].[data_mod] > @LastSynchronizationTime AND [Task].[czas_rozp] > @StartDate AND [Task].[czas_zak] < @FinishDate"
                               + " ORDER BY [Task].[czas_rozp]";
                        }

                        SqlCommand productionCommand = new SqlCommand(query, productionConnection);
                        productionCommand.CommandTimeout = 120;
                        productionCommand.Parameters.AddWithValue("StartDate", startDate);
                        productionCommand.Parameters.AddWithValue("FinishDate", finishDate);
                        // The parameter is added only when the query text refers to it.
                        if (lastSynchronizationTime.HasValue)
                        {
                            productionCommand.Parameters.AddWithValue("LastSynchronizationTime", lastSynchronizationTime.Value);
                        }
                        SqlDataReader reader = productionCommand.ExecuteReader();
                        while (reader.Read())
                        {
                            PayrollValueModel payrollValue = new PayrollValueModel();
                            payrollValue.endDate = Convert.ToDateTime(reader["czas_zak"]);//EMF-614 Zmiana z "czas_proc" na "czas_zak" /data zakończenia/ zaznaczenia zadania w rejestracji czasu PCC/
                            payrollValue.forgeinIdOperation = Convert.ToInt32(reader["operacja"]);//identyfikacja sesji
                            string templateName = reader["wzorzec"].ToString();
                            payrollValue.foregnWorkingDayId = 0;
                            payrollValue.startDate = Convert.ToDateTime(reader["czas_rozp"]);
                            payrollValue.templateName = templateName;
                            payrollValue.workingCode = reader["id_normy"].ToString();
                            bool czyNiji = (bool)reader["czy_niji"];
                            var modDate = Convert.ToDateTime(reader["data_mod"]);
                            // A full load marks every row create. An incremental load marks a row
                            // create only when data_mod equals the last sync time, and update when
                            // it is later.
                            if (lastSynchronizationTime == null || lastSynchronizationTime.HasValue && modDate == lastSynchronizationTime.Value)
                            {
                                payrollValue.action = ActionType.create;
                            }
                            else
                            {
                                payrollValue.action = ActionType.update;
                            }
                            // The quantity is converted through double before becoming decimal.
                            payrollValue.value = (decimal)Convert.ToDouble(reader["ilosc"]);

                            payrollValue.WorkOut = czyNiji;
                            payrollValues.Add(payrollValue);
                        }
                        // The reader must be closed before the next ExecuteReader on this
                        // connection, because SqlConnection allows one open reader at a time
                        // unless MARS is enabled.
                        reader.Close();

                        //Rejestratory czasu
                        if (!lastSynchronizationTime.HasValue)
                        {
                            // Registry rows are filtered by the task's czas_zmiany, not by the
                            // registry's own times.
                            query = @"SET DATEFORMAT YMD; 
                            SELECT       
                             [TaskRegistry].czas, 
                             [TaskRegistry].czas_poc, 
                             [TaskRegistry].czas_kon, 
                             [Task].czas_zmiany,
                             [TaskRegistry].[data_mod],
                             [Task].id,
                             [TaskRegistry].operacja,
                             [TaskRegistry].id_placowki,
                             [TaskRegistry].id_normy_rob,
                             [TaskRegistry].ilosc_do_rozl
                             FROM KD.StanRejestratora AS [TaskRegistry]
                             INNER JOIN KD.StanZlecenia AS [Task] ON [TaskRegistry].id_czas_zlec = [Task].id
                             WHERE [Task].czas_zmiany > @StartDate AND [Task].czas_zmiany < @FinishDate" +
                             @" ORDER BY [Task].czas_zmiany";
                        }
                        else
                        {
                            // This uses the same equal-or-later split as the task query, but tests
                            // the registry's data_mod.
                            query = @"SET DATEFORMAT YMD; 
                            SELECT       
                             [TaskRegistry].czas, 
                             [TaskRegistry].czas_poc, 
                             [TaskRegistry].czas_kon,
                             [Task].czas_zmiany,
                             [TaskRegistry].[data_mod],
                             [Task].id,
                             [TaskRegistry].operacja,
                             [TaskRegistry].id_placowki,
                             [TaskRegistry].id_normy_rob,
                             [TaskRegistry].ilosc_do_rozl
                             FROM KD.StanRejestratora AS [TaskRegistry]
                             INNER JOIN KD.StanZlecenia AS [Task] ON [TaskRegistry].id_czas_zlec = [Task].id
                             WHERE [TaskRegistry].data_mod = @LastSynchronizationTime AND [Task].czas_zmiany > @StartDate AND [Task].czas_zmiany < @FinishDate" +
                             @" UNION ALL
                             SELECT       
                             [TaskRegistry].czas, 
                             [TaskRegistry].czas_poc, 
                             [TaskRegistry].czas_kon,
                             [Task].czas_zmiany,
                             [TaskRegistry].[data_mod],
                             [Task].id,
                             [TaskRegistry].operacja,
                             [TaskRegistry].id_placowki,
                             [TaskRegistry].id_normy_rob,
                             [TaskRegistry].ilosc_do_rozl
                             FROM KD.StanRejestratora AS [TaskRegistry]
                             INNER JOIN KD.StanZlecenia AS [Task] ON [TaskRegistry].id_czas_zlec = [Task].id
                             WHERE [TaskRegistry].data_mod > @LastSynchronizationTime AND [Task].czas_zmiany > @StartDate AND [Task].czas_zmiany < @FinishDate"
                             + " ORDER BY [Task].czas_zmiany";
                        }

                        productionCommand = new SqlCommand(query, productionConnection);
                        productionCommand.CommandTimeout = 120;
                        productionCommand.Parameters.AddWithValue("StartDate", startDate);
                        productionCommand.Parameters.AddWithValue("FinishDate", finishDate);
                        if (lastSynchronizationTime.HasValue)
                        {
                            productionCommand.Parameters.AddWithValue("LastSynchronizationTime", lastSynchronizationTime.Value);
                        }
                        reader = productionCommand.ExecuteReader();
                        while (reader.Read())
                        {
                            PayrollValueModel payrollValue = new PayrollValueModel();
                            // Registry rows take their period from czas_poc and czas_kon, and
                            // their value from czas.
                            payrollValue.endDate = Convert.ToDateTime(reader["czas_kon"]);
                            payrollValue.forgeinIdOperation = Convert.ToInt32(reader["operacja"]);//identyfikacja sesji
                            var modDate = Convert.ToDateTime(reader["data_mod"]);
                            if (lastSynchronizationTime == null || lastSynchronizationTime.HasValue && modDate == lastSynchronizationTime.Value)
                            {
                                payrollValue.action = ActionType.create;
                            }
                            else
                            {
                                payrollValue.action = ActionType.update;
                            }
                       
                            payrollValue.value = (decimal)Convert.ToDouble(reader["czas"]);
                            payrollValue.startDate = Convert.ToDateTime(reader["czas_poc"]);
                            // Empty template and working code make these rows sort ahead of named
                            // templates in the final ordering.
                            payrollValue.templateName = "";
                            payrollValue.workingCode = "";
                            payrollValues.Add(payrollValue);
                        }
                        reader.Close();
                    }

                    // The logic branch runs one query per comma-separated template name. Each name
                    // is used as a table name under the KD schema.
                    if (payrollLogic)
                    {
                        foreach (var synchronizationTemplate in synchronizationTemplates.Split(','))
                        {
                            // Doubling ] escapes the name inside the [ ] bracket-quoted identifier
                            // in the SQL text.
                            string tableName = synchronizationTemplate.Replace("]", "]]");
                            if (!lastSynchronizationTime.HasValue)
                            {
                                query = @"SET DATEFORMAT YMD; 
                                SELECT K.[pracownik],K.[wzorzec],K.[data],K.[dzien],K.[normaSymbol],K.[skladnikSymbol],K.[czas],K.[ilosc],K.[jedn],K.[niji],K.[data_mod],K.[usun]
                                FROM [KD].[" + tableName + "] AS K WHERE K.[data] > @StartDate AND K.[data] < @FinishDate" + " ORDER BY [data]";
                            }
                            else
                            {
                                query = @"SET DATEFORMAT YMD; 
                                SELECT K.[pracownik],K.[wzorzec],K.[data],K.[dzien],K.[normaSymbol],K.[skladnikSymbol],K.[czas],K.[ilosc],K.[jedn],K.[niji],K.[data_mod],K.[usun]
                                FROM [KD].[" + tableName + @"] AS K
                                WHERE K.[data_mod] = @LastSynchronizationTime AND K.[data] > @StartDate AND K.[data] < @FinishDate 
                                UNION ALL 
                                SELECT K.[pracownik],K.[wzorzec],K.[data],K.[dzien],K.[normaSymbol],K.[skladnikSymbol],K.[czas],K.[ilosc],K.[jedn],K.[niji],K.[data_mod],K.[usun] 
                                FROM [KD].[" + tableName + @"] AS K 
                                WHERE K.[data_mod] > @LastSynchronizationTime AND K.[data] > @StartDate AND K.[data] < @FinishDate" + " ORDER BY [data]";
                            }

                            // The Classes flag and the Logic flag compare one setting against two
                            // different values, so only one branch runs. Declaring
                            // productionCommand and reader again inside this block therefore does
                            // not clash.
                            SqlCommand productionCommand = new SqlCommand(query, productionConnection);
                            productionCommand.CommandTimeout = 120;
                            productionCommand.Parameters.AddWithValue("StartDate", startDate);
                            productionCommand.Parameters.AddWithValue("FinishDate", finishDate);
                            if (lastSynchronizationTime.HasValue)
                            {
                                productionCommand.Parameters.AddWithValue("LastSynchronizationTime", lastSynchronizationTime.Value);
                            }
                            SqlDataReader reader = productionCommand.ExecuteReader();
                            while (reader.Read())
                            {
                                PayrollValueModel payrollValue = new PayrollValueModel();
                                payrollValue.foregnWorkingDayId = 0;
                                string templateName = reader["wzorzec"].ToString();
                                // Only the date part is kept. GetWorkTimeInHours adds the
                                // schedule's hours to that midnight.
                                DateTime date = Convert.ToDateTime(reader["data"]).Date;

                                // This call opens its own connections, so it can run while this
                                // reader is still open.
                                GetWorkTimeInHours(Convert.ToInt32(reader["pracownik"]), date, kipConnectionString, out DateTime? startHour, out DateTime? endHour);
                                // Rows with no resolvable shift are logged and skipped, so one bad
                                // row does not stop the import.
                                if (startHour == null || endHour == null)
                                {
                                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, $"Błąd importu kwalifikacji płacowych. Pracownik[{reader["pracownik"]}], DataOd:[{startDate}], DataDo:[{finishDate}]. Skipped...");
                                    continue;//pominięcie błędnych danych, aby oddzielne transakcje nie przerywały importu
                                }
                                payrollValue.startDate = startHour.Value;
                                payrollValue.endDate = endHour.Value;
                                payrollValue.templateName = templateName;
                                // The norm symbol is preferred, and the component symbol is used
                                // when the norm symbol is empty or NULL.
                                if (!string.IsNullOrEmpty(Convert.ToString(reader["normaSymbol"])))
                                {
                                    payrollValue.workingCode = reader["normaSymbol"].ToString();
                                }
                                else
                                {
                                    payrollValue.workingCode = reader["skladnikSymbol"].ToString();
                                }
                                payrollValue.value = (decimal)Convert.ToDouble(reader["ilosc"]);

                                var usuwane = Convert.ToString(reader["usun"]);
                                // Here create covers data_mod at or before the last sync time, not
                                // only an exact match. A later row becomes delete only for the
                                // LS_SYNCHROT template with usun equal to "1", and update
                                // otherwise.
                                if (lastSynchronizationTime == null || lastSynchronizationTime.HasValue && DateTime.Compare(Convert.ToDateTime(reader["data_mod"]), lastSynchronizationTime.Value) <= 0)
                                {
                                    payrollValue.action = ActionType.create;
                                }
                                else if (synchronizationTemplate == "LS_SYNCHROT" && usuwane == "1")
                                {
                                    payrollValue.action = ActionType.delete;
                                }
                                else
                                {
                                    payrollValue.action = ActionType.update;
                                }

                                string czyNiji = Convert.ToString(reader["niji"]);
                                // Only the text "0" means false. Any other text, including empty,
                                // sets WorkOut to true.
                                if (czyNiji == "0")
                                {
                                    payrollValue.WorkOut = false;
                                }
                                else
                                {
                                    payrollValue.WorkOut = true;
                                }
                                payrollValues.Add(payrollValue);
                            }
                            reader.Close();
                        }
                    }
                }
                // The loop walks backwards so that RemoveAt does not shift entries that have not
                // been checked yet.
                for (var i = payrollValues.Count - 1; i > -1; i--)
                {
                    //pomijanie kwalifikacji o wartości równej zero
                    if (payrollValues[i].value == 0)
                    {
                        payrollValues.RemoveAt(i);
                    }
                }
                // OrderBy is stable, so entries with the same template keep the order in which the
                // queries returned them.
                return payrollValues.OrderBy(pv => pv.templateName).ToList();
            });
        }

       

        #region R2PLATNIK

        /// <summary>
        /// Pobranie listy pracowników z bazy R2Platnik
        /// </summary>
        /// <param name="connectionParams"></param>
        /// <returns></returns>
        public (ExportUsersModel, System.Net.HttpStatusCode) GetR2PEmployees(R2PlatnikConnectionModel connectionParams)
        {
            // Every exit inside the try calls R2PAPICommon.CloseConnections before returning. A
            // login failure does not, because no connection was opened.
            try
            {
                //Logowanie serwisu i otwarcie połączenia
                bool? status = R2PAPICommon.OpenConnections(connectionParams.R2PlatnikUser,
                                        connectionParams.R2PlatnikPassword,
                                        connectionParams.R2PlatnikConfigPath,
                                        connectionParams.Nip);

                // A null status is treated the same as false.
                if (status != true)
                {
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [OpenConnections]");
                    return (null, System.Net.HttpStatusCode.Unauthorized);
                }

                //Otwarcie potrzebnych tablic
                StringBuilder buf = new StringBuilder(16384);
                // The employee table is opened with OpenTableEx. The four group tables use
                // OpenTable. A zero handle means the open failed.
                int pracownicyH = R2PAPI.OpenTableEx("PRACOWNICY", false, "");
                if (pracownicyH == 0)
                {
                    R2PAPI.GetLastError(buf);
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [R2PAPI.OpenTable(PRACOWNICY)]");
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return (null, System.Net.HttpStatusCode.BadRequest);
                }
                int dzialyH = R2PAPI.OpenTable("DZIAŁY", false);
                if (dzialyH == 0)
                {
                    R2PAPI.GetLastError(buf);
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [R2PAPI.OpenTable(DZIAŁY)]");
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return (null, System.Net.HttpStatusCode.BadRequest);
                }
                int oddzialyH = R2PAPI.OpenTable("ODDZIAŁY", false);
                if (oddzialyH == 0)
                {
                    R2PAPI.GetLastError(buf);
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [R2PAPI.OpenTable(ODDZIAŁY)]");
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return (null, System.Net.HttpStatusCode.BadRequest);
                }
                int zespolyH = R2PAPI.OpenTable("ZESPOŁY", false);
                if (zespolyH == 0)
                {
                    R2PAPI.GetLastError(buf);
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [R2PAPI.OpenTable(ZESPOŁY)]");
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return (null, System.Net.HttpStatusCode.BadRequest);
                }
                int jednostkiH = R2PAPI.OpenTable("JEDNOSTKI", false);
                if (jednostkiH == 0)
                {
                    R2PAPI.GetLastError(buf);
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [R2PAPI.OpenTable(JEDNOSTKI)]");
                    CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                    R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                    return (null, System.Net.HttpStatusCode.BadRequest);
                }


                //Przelecenie tabeli PRACOWNICY
                List<ImportModel> importModels = new List<ImportModel>();
                // The record count is read here but not used below.
                int rc = R2PAPI.TableRecordCount(pracownicyH);
                // Master-detail linking is switched off for the sequential walk and switched back
                // on in the finally block. This still happens if a read throws.
                R2PAPI.TableDisableMasterDetail(pracownicyH, true);
                try
                {
                    R2PAPI.TableFirst(pracownicyH);
                    while (!R2PAPI.TableEOF(pracownicyH))
                    {

                        // One shared buffer is reused for every string field, so each value is
                        // copied out with ToString before the next read.
                        R2PAPI.GetTableFieldAsString(pracownicyH, "Nazwisko", buf);
                        string nazwisko = buf.ToString();
                        R2PAPI.GetTableFieldAsString(pracownicyH, "Imie", buf);
                        string imie = buf.ToString();
                        R2PAPI.GetTableFieldAsString(pracownicyH, "Identyfikator", buf);
                        // The login read overwrites the Identyfikator text in the buffer, so only
                        // login is kept.
                        R2PAPI.GetTableFieldAsString(pracownicyH, "login", buf);
                        string login = buf.ToString();
                        int x_i = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_I");
                        int x_idzial = 0;
                        int x_ioddzial = 0;
                        int x_izespol = 0;
                        int x_ijednostka = 0;
                        x_ijednostka = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_IJednostka");
                        x_izespol = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_IZespol");
                        x_idzial = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_IDzial");
                        x_ioddzial = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_IOddzial");
                        // The most specific non-zero level wins: jednostka, then zespół, then
                        // dział, then oddział. For example, jednostka 0 and zespół 12 give idGrupy
                        // 12, looked up in ZESPOŁY.
                        int idGrupy = x_ijednostka;
                        int tableHandler = jednostkiH;
                        if (idGrupy == 0)
                        {
                            idGrupy = x_izespol;
                            tableHandler = zespolyH;
                        }
                        if (idGrupy == 0)
                        {
                            idGrupy = x_idzial;
                            tableHandler = dzialyH;
                        }
                        if (idGrupy == 0)
                        {
                            idGrupy = x_ioddzial;
                            tableHandler = oddzialyH;
                        }
                        int x_iprzelozony = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_IPrzelozony");

                        // If the group record cannot be found, the employee is skipped. TableNext
                        // must run before continue, or the loop would read the same record again.
                        if (idGrupy > 0 && !R2PAPI.TableLocate(tableHandler, "X_I", idGrupy, false))
                        {
                            R2PAPI.GetLastError(buf);
                            CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [R2PAPI.TableLocate(DZIAŁY => X_I)]");
                            CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                            R2PAPI.TableNext(pracownicyH);
                            continue;
                        }
                        // When idGrupy is 0, no locate is done and the employee has no group name.
                        R2PAPI.GetTableFieldAsString(tableHandler, "Nazwa", buf);
                        // When idGrupy is 0, the buffer holds the Nazwa of whatever the table
                        // cursor points at, so the name is replaced by an empty string.
                        string nazwa = idGrupy > 0 ? buf.ToString() : "";

                        //Wyciągnięcie idElementu stanowiska na którym pracuje pracownik - stanowisko dziedziczy najwyższy przełożony
                        int x_ipracownika = R2PAPI.GetTableFieldAsInteger(pracownicyH, "X_IPracownika");
                        // The employee's own X_IPracownika replaces the manager id only when no
                        // manager is set.
                        if (x_iprzelozony == 0 && x_ipracownika != 0)
                        {
                            x_iprzelozony = x_ipracownika;
                        }

                        var isShared = R2PAPI.GetTableFieldAsBoolean(pracownicyH, "Shared");
                        // A composite id whose text is "0" is stored as null.
                        var parentCompositeERPGroup = CreateParentCompositeIdentifier(x_ioddzial, x_idzial, x_izespol, x_ijednostka).ToString();

                        //BE #7321
                        importModels.Add(new ImportModel()
                        {
                            idERPEmployee = x_i,
                            employeeName = imie,
                            employeeSurname = nazwisko,
                            employeeMail = "",
                            employeeFirstPass = "",
                            groupName = nazwa,
                            idERPGroup = idGrupy,
                            compositIdERPGroup = CreateCompositeIdentifier(x_ioddzial, x_idzial, x_izespol, x_ijednostka).ToString(),
                            parentCompositeERPGroup = parentCompositeERPGroup == "0" ? null : parentCompositeERPGroup,
                            idERPManager = x_iprzelozony,
                            idERPDeputyManager = 0,
                            employeeLogin = login,
                            birthDate = new DateTime(),
                            archiveStatus = !(CzyIstniejeAktywnaUmowa(x_i, DateTime.Today) & isShared),
                            roles = new List<string>(),
                            employeeLoginAD = "",
                            pesel = "",
                            phone = ""
                        });
                        // The cursor advances at the end of each pass. The only other advance is
                        // in the skip branch above.
                        R2PAPI.TableNext(pracownicyH);
                    }
                }
                finally
                {
                    // This restores master-detail linking before the second pass, which reads the
                    // detail tables.
                    R2PAPI.TableDisableMasterDetail(pracownicyH, false);
                }

                // The second pass fills in contact and personal fields for each collected
                // employee. Any employee that can no longer be located ends the whole call with
                // NotFound.
                foreach (ImportModel user in importModels)
                {
                    if (!R2PAPI.TableLocate(pracownicyH, "X_I", user.idERPEmployee, false))
                    {
                        R2PAPI.GetLastError(buf);
                        CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PEmployees [R2PAPI.TableLocate(PRACOWNICY => Nazwisko;Imie)]");
                        CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, buf.ToString());
                        R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                        return (null, System.Net.HttpStatusCode.NotFound);
                    }

                    // Both detail tables are opened after the locate has placed PRACOWNICY on this
                    // employee and after master-detail linking was switched back on.
                    int daneH = R2PAPI.OpenTable("DANE PERSONALNE", false);
                    DateTime dataUrodzenia = R2PAPI.GetTableFieldAsDate(daneH, "Data_urodzenia");
                    R2PAPI.GetTableFieldAsString(daneH, "PESEL", buf);
                    string pesel = buf.ToString();

                    int zatrudnieniaH = R2PAPI.OpenTable("AKTUALNE ZATRUDNIENIE", false);
                    R2PAPI.GetTableFieldAsString(zatrudnieniaH, "Email_sluzb", buf);
                    string mail = buf.ToString();
                    R2PAPI.GetTableFieldAsString(zatrudnieniaH, "Tel_sluzb_1", buf);
                    string telefon = buf.ToString();

                    // The first password is the last five characters of PESEL, or the whole PESEL
                    // when it is shorter. When PESEL is empty, the birth date is used as yyyyMMdd.
                    string haslo = (pesel.Length > 5) ? pesel.Substring(pesel.Length - 5, 5) : pesel;
                    if (String.IsNullOrEmpty(haslo))
                    {
                        haslo = dataUrodzenia.ToString("yyyyMMdd");
                    }

                    user.employeeMail = mail;
                    user.employeeFirstPass = haslo;
                    user.pesel = pesel;
                    user.phone = telefon;
                    user.birthDate = dataUrodzenia;

                }

                //Przygotowanie listy użytkowników i grup
                List<UserModel> users = new List<UserModel>();
                // blocked takes archiveStatus. That value is true unless the employee has an
                // active contract today and the Shared flag is set. The single & means
                // CzyIstniejeAktywnaUmowa is called for every employee.
                foreach (ImportModel user in importModels)
                {
                    users.Add(new UserModel()
                    {
                        foreignId = user.idERPEmployee,
                        blocked = user.archiveStatus,
                        email = user.employeeMail,
                        firstName = user.employeeName,
                        lastName = user.employeeSurname,
                        password = user.employeeFirstPass,
                        userName = user.employeeLogin,
                        birthDate = user.birthDate,
                        roles = user.roles,
                        loginAD = "",
                        pesel = user.pesel,
                        phone = user.phone
                    });
                }
                // Groups from the employees come first. Structure groups are added only when their
                // foreignIdComposite is not already present, so no composite id appears twice from
                // that step.
                List<GroupModel> groups = GetGroupsByCompositeId(importModels);


                //ticket: BE-6691
                List<GroupModel> structures = this.GetR2POrganizationalStructure(connectionParams);
                foreach (var item in structures)
                {
                    if (!groups.Any(g => g.foreignIdComposite == item.foreignIdComposite))
                    {
                        groups.Add(item);
                    }
                }

                ExportUsersModel model = new ExportUsersModel();
                model.Users = users;
                model.Groups = groups;
                // The connections are closed on success here, on the early error returns above
                // and in the catch block.
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                return (model, System.Net.HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                // Any exception from the calls above ends here. The connections are closed and the
                // result is null with InternalServerError.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: ImportRepository.GetR2PEmployess");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                R2PAPICommon.CloseConnections(connectionParams.R2PlatnikUser);
                return (null, System.Net.HttpStatusCode.InternalServerError);
            }
        }
        #endregion

        #endregion PUBLIC METHODS
    }
}
