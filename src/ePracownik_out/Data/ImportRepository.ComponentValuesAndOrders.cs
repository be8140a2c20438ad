/*
 * Reads two sets of data from SQL Server through the connection string it is given. Payroll
 * component values come for periods that lie fully inside a date range, and only for employees
 * returned by the template lookup. Order numbers come as a dictionary, with optional bounds on
 * entry date. Each method opens its own connection, runs a single query, maps each row by column
 * position into a model and returns the list. On any exception it logs a label and the exception,
 * then rethrows.
 */
using ePracownik_out.Logging;
using ePracownik_out.Models;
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
        public async Task<List<PayrollValueModel>> GetPayrollValues(string kipConnectionString, string synchronizationTemplates, DateTime startDate, DateTime finishDate)
        {
            try
            {
                // Moves the upper bound one day forward, so periods that end on the given finish
                // day still pass the strict "o.data_do < @finishDate" test.
                finishDate = finishDate.AddDays(1);

                var result = new List<PayrollValueModel>();

                // Employee ids are filtered here in C# after each row is read, not in SQL, so the
                // query itself returns every employee's rows.
                var usersIdsAccordingToTemplate = CommonRepository.GetUsersAccordingToTemplates(kipConnectionString, synchronizationTemplates);

                using SqlConnection connection = new SqlConnection(kipConnectionString);
                // Rows where the value is NULL become 0. For corrected periods, the value is
                // negated when the component's znaczniki has bit 0x4 set. For other periods there
                // are three cases. If the component allows negatives (znaczniki2 bit 1), the sign
                // follows the row's own znaczniki bit 0x4. Otherwise, if znaczniki5 has bit 0x0400
                // set, values of 0 or less are clamped to 0 before the component sign rule
                // applies. In all remaining cases only the component sign rule applies. Only
                // components in sets whose group has parent 40 are read. DISTINCT collapses
                // duplicates from multiple set memberships.
                var sql = @"SET DATEFORMAT ymd;SELECT distinct ws.id_pracownika as id_pracownika, s.id as id_skladnika,  
                    o.id as id_okresu, o.nazwa as nazwa_okresu, o.okresBazowy as okres_bazowy, o.okresPodDoch as okres_podatkowy, o.okresZUS as okres_ZUS,             
                    (CASE WHEN o.korygowany IS NOT NULL THEN --kiedy korygowany
 			                (CASE WHEN 0x4 & s.znaczniki = 0x4 THEN --kiedy ujemna
						                ISNULL(-ws.[wartosc], 0) 
					                else
						                ISNULL(ws.[wartosc], 0) 
						                end)
		                    else	--okresy standartowe
			                (case when s.znaczniki2 & 1=1 then --dopuszczamy wartosc ujemna
				                (CASE WHEN 0x4 & ws.znaczniki = 0x4 THEN --kiedy ujemna
						                ISNULL(-ws.[wartosc], 0) 
					                else
						                ISNULL(ws.[wartosc], 0) 
						                end)
			                else----dopuszczamy wartosc ujemna
				                (case when s.znaczniki5 & 0x0400 = 0x0400 THEN--kiedy wartość zero
					                case when ISNULL(ws.[wartosc], 0)<=0 then	0
					                else
						                (CASE WHEN 0x4 & s.znaczniki = 0x4 THEN --kiedy ujemna
							                ISNULL(-ws.[wartosc], 0) 
						                else
							                ISNULL(ws.[wartosc], 0) 
							                end)
						                end
				                else
					                (CASE WHEN 0x4 & s.znaczniki = 0x4 THEN --kiedy ujemna
						                ISNULL(-ws.[wartosc], 0) 
					                else
						                ISNULL(ws.[wartosc], 0) 
						                end)
				                end)--koniec --kiedy wartość zero
			                end)--okres nie korygowany		  
		                    END) as wartosc
                            FROM [KD].[WARTOSCI_SKL] ws 
                            JOIN [KD].[SKLADNIKI] s ON (ws.id_skladnika = s.id) JOIN [KD].[OKRESY] o ON ws.okres = o.id 
				            JOIN [KD].[ZESTAWY] z ON s.id = z.element
				            JOIN [KD].[GRUPY] g ON z.id_zestawu = g.id and g.id_parent = 40
                            where s.id = ws.id_skladnika and o.znaczniki IN (21,53,5) and ws.id_pracownika > 0 AND o.data_od >= @startDate AND o.data_do < @finishDate";


                SqlCommand sqlCommand = new SqlCommand(sql, connection);
                sqlCommand.CommandTimeout = 360;
                // Dates travel as yyyy-MM-dd strings, and the leading SET DATEFORMAT ymd makes the
                // server parse them in that order.
                sqlCommand.Parameters.AddWithValue("@startDate", startDate.ToString("yyyy-MM-dd"));
                sqlCommand.Parameters.AddWithValue("@finishDate", finishDate.ToString("yyyy-MM-dd"));

                connection.Open();

                using SqlDataReader reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    var userId = reader.GetInt32(0);

                    if (usersIdsAccordingToTemplate.Contains(userId))
                    {
                        // Ordinals follow the SELECT column order, and a NULL in the name or date
                        // columns would make the typed getters throw.
                        result.Add(new PayrollValueModel()
                        {
                            EmployeeId = reader.GetInt32(0),
                            PayrollComponentId = reader.GetInt32(1),
                            PeriodId = reader.GetInt32(2),
                            PeriodName = reader.GetString(3),
                            BasePeriodDate = reader.GetDateTime(4),
                            TaxPeriodDate = reader.GetDateTime(5),
                            zusPeriodDate = reader.GetDateTime(6),
                            PayrollComponentValue = reader.GetDouble(7)
                        });
                    }
                }


                return result;
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetPayrollValues");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                // A bare throw keeps the original stack trace for the caller after logging.
                throw;
            }
        }

        public async Task<List<DictionaryElement>> GetOrdersDictionary(string kipConnectionString, string startDate, string endDate)
        {
            try
            {
                var result = new List<DictionaryElement>();

                using SqlConnection connection = new SqlConnection(kipConnectionString);
                // Orders with status 1 or 14–17 and orders without numerFK are excluded, and
                // numerFK becomes the order number.
                var sql = @"SET DATEFORMAT ymd;SELECT [id] ,[numerFK] as number
                        FROM [HM].[LEZlecenia_Zlecenie] where numerStatusu NOT IN (1,14,15,16,17) AND numerFK is not null";

                // Each date condition is appended only when its bound is non-blank, so a null or
                // whitespace bound leaves that side open.
                if (!string.IsNullOrWhiteSpace(startDate))
                {
                    sql += " AND dataWprowadzenia >= @startDate";
                }

                if (!string.IsNullOrWhiteSpace(endDate))
                {
                    sql += " AND dataWprowadzenia <= @endDate";
                }
                
                SqlCommand sqlCommand = new SqlCommand(sql, connection);
                sqlCommand.CommandTimeout = 360;
                // Both parameters are always added; when a condition was not appended, its
                // parameter is simply unreferenced. A null bound becomes DBNull, and the text is
                // passed unchanged for the server to parse.
                sqlCommand.Parameters.AddWithValue("@startDate", (object)startDate ?? DBNull.Value);
                sqlCommand.Parameters.AddWithValue("@endDate", (object)endDate ?? DBNull.Value);

                connection.Open();

                using SqlDataReader reader = sqlCommand.ExecuteReader();

                while (reader.Read())
                {
                    result.Add(new DictionaryElement()
                    {
                        Id = reader.GetInt32(0),
                        OrderNumber = reader.GetString(1)
                    });
                }


                // Returns an empty list when no order matches.
                return result;
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetOrdersDictionary");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                throw;
            }
        }
    }
}
