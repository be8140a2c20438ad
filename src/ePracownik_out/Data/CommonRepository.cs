/*
 * Reads employee ids from the HR database, narrows them to active employees, and decodes packed
 * time values. GetActiveEmployees is the shared filter. Both other queries first load that list on
 * its own connection, then read their own result set and keep only ids found in it. Each query
 * opens and disposes its own connection, so callers pass only a connection string and get plain id
 * lists back in reader order.
 */
using ePracownik_out.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace ePracownik_out.Data
{
    public static class CommonRepository
    {
        /// <summary>
        /// Returns ids from KD.VV_PRACOWNICY whose znaczniki is below 16000, in reader order, or an
        /// empty list when no row matches.
        /// </summary>
        public static List<int> GetActiveEmployees(string kipConnectionString)
        {
            List<int> results = new List<int>();
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string selectSql = @"SELECT [idpracownika] FROM [KD].[VV_PRACOWNICY] where znaczniki < 16000";
                SqlCommand searchCommand = new SqlCommand(selectSql, con);
                searchCommand.CommandTimeout = 120;

                con.Open();
                using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        results.Add(dataReader.GetInt32(0));
                    }
                }
            }
            return results;
        }

        public static List<int> GetUsersAccordingToTemplates(string kipConnectionString, string templates)
        {
            List<int> results = new List<int>();
            // This list is loaded and its connection disposed before the main query opens, so only
            // one connection is held at a time. Each List.Contains test below is a linear scan of
            // this list.
            List<int> activeEmployees = GetActiveEmployees(kipConnectionString);
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                // Column order matters because wzorce is read by ordinal 9 below. ISNULL turns the
                // NULL that the view gives an employee with no current template into an empty
                // string; GetString would throw on NULL.
                string selectSql = @"SELECT idpracownika, imie1 as imie, nazwisko as nazwisko, email as email_pracownika, pesel as pesel, dzial as dzial, idDzialu as iddzialu,
                    dataUrodzenia, znaczniki, ISNULL(wzorce, '') as wzorce FROM [dbo].[ePra_employee_config_base] ";
                SqlCommand searchCommand = new SqlCommand(selectSql, con);
                searchCommand.CommandTimeout = 120;

                con.Open();
                using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        bool dodac = false;
                        string empWzorce = dataReader.GetString(9);/*indeks 9 dla wzorce oznacza szablony*/
                        // The view joins template names with " | " and drops the leading
                        // separator, so "A | B" splits into ["A","B"]. An empty string gives an
                        // empty array that matches nothing. Matching uses exact, case-sensitive
                        // string equality.
                        string[] employeeWzorceArray = empWzorce.Split(new string[] { " | " }, StringSplitOptions.RemoveEmptyEntries);
                        int idEmployee;
                        // A null or empty templates argument turns the template filter off, so
                        // every active employee that has a row in the view is returned.
                        if (!string.IsNullOrEmpty(templates))
                        {
                            string[] templatesArray = templates.Split(new string[] { " | " }, StringSplitOptions.RemoveEmptyEntries);//da np array ["szablon1","szablon2"] z "szablon1 | szablon2"
                            foreach (string t in templatesArray)
                            {
                                if (employeeWzorceArray.Contains(t))
                                {
                                    dodac = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            dodac = true;
                        }
                        // A NULL id becomes 0 and is then kept only if 0 is among the active ids.
                        idEmployee = dataReader.IsDBNull(0) ? 0 : dataReader.GetInt32(0);
                        if (activeEmployees.Contains(idEmployee) & dodac)
                        {
                            results.Add(idEmployee);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Finds calendar ids of schedule instances whose czas_utw is greater than lastTimestamp,
        /// which is compared as a plain integer, and keeps only the active ones. DISTINCT makes
        /// each id appear at most once.
        /// </summary>
        public static List<int> GetUsersFromLastChangedPatternInstances(long lastTimestamp, string kipConnectionString)
        {
            List<int> results = new List<int>();
            List<int> activeEmployees = GetActiveEmployees(kipConnectionString);
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                string selectSql = string.Format(
                    @"SELECT distinct kalendarz FROM [KD].[INST_SCH_CZAS] WHERE czas_utw > {0}"
                    , lastTimestamp);
                SqlCommand searchCommand = new SqlCommand(selectSql, con);
                searchCommand.CommandTimeout = 120;

                con.Open();
                using (SqlDataReader dataReader = searchCommand.ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        if (activeEmployees.Contains(dataReader.GetInt32(0)))
                        {
                            results.Add(dataReader.GetInt32(0));
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Pobranie informacji o tym, co dokładnie wprowadzono jako week_pattern do tabeli KD.INST_SCH_CZAS
        /// Przy wartości przekroczenia doby odejmowana jest wartość 128, a wynik to godziny * 256 + minuty
        /// </summary>
        public static TimeSpan GetTimeFromInteger(int time, bool przekroczenieDoby)
        {
            // Worked example: with przekroczenieDoby true, 670 becomes 542, which decodes below to
            // 02:30. A result below 0 after the subtraction gives a negative TimeSpan.
            if (przekroczenieDoby)
            {
                //Teraz trzeba od tego odjąć, aby uzyskać dobrą wartość
                time -= 128;
            }

            if (time < 256)
            {
                return new TimeSpan(0, time, 0);
            }
            else
            {
                // For 542: 542 / 256 = 2 hours, and 542 - 512 = 30 minutes. Values under 256 would
                // give the same result here, since hours would be 0.
                int hours = time / 256;
                int minutes = time - (hours * 256);

                return new TimeSpan(hours, minutes, 0);
            }
        }
    }
}
