/*
 * Opens and closes an R2PAPI session and provides two date helpers. OpenConnections runs
 * ConnectBin and LoginUser, opens the FIRMY table, and calls ConnectDaneX for either the first
 * firm or the firm whose NIP matches. It returns null on any logged error, false when no NIP
 * matches and true otherwise. CloseConnections logs the user off and closes all tables, and is the
 * call a caller makes after a non-null result.
 */
using ePracownik_out.Logging;
using System;
using System.Text;
using static ePracownik_out.Logging.CustomLogging;

namespace ePracownik_out.R2Platnik
{
    public static class R2PAPICommon
    {
        /// <param name="nip">enter NIP, if the company should be searched</param>
        public static bool? OpenConnections(string R2PlatnikUser, string R2PlatnikPass, string R2PlatnikPath, string nip)
        {
            // One buffer holds both the GetLastError text and each NIP read in the loop, and every
            // call overwrites its previous content.
            StringBuilder SB = new StringBuilder(16384);

            if (!R2PAPI.ConnectBin(R2PlatnikPath))
            {
                R2PAPI.GetLastError(SB);
                LogMessage(TracingLevel.ERROR, "Błąd: R2PAPICommon.OpenConnections [R2PAPI.ConnectBin]");
                LogMessage(TracingLevel.ERROR, SB.ToString());
                return null;
            }
            // A failed login returns null without LogoffUser or CloseAllTables, since no tables
            // are open yet. From here on, every failure logs off and closes all tables.
            if (R2PAPI.LoginUser(R2PlatnikUser, R2PlatnikPass) == 0)
            {
                R2PAPI.GetLastError(SB);
                LogMessage(TracingLevel.ERROR, "Błąd: R2PAPICommon.OpenConnections [R2PAPI.LoginUser]");
                LogMessage(TracingLevel.ERROR, SB.ToString());
                return null;
            }

            int tableFirms = R2PAPI.OpenTable("FIRMY");
            if (tableFirms == 0)
            {
                R2PAPI.GetLastError(SB);
                LogMessage(TracingLevel.ERROR, "Błąd: R2PAPICommon.OpenConnections [R2PAPI.OpenTable(FIRMY)]");
                LogMessage(TracingLevel.ERROR, SB.ToString());
                R2PAPI.LogoffUser(R2PlatnikUser);
                R2PAPI.CloseAllTables();
                return null;
            }
            R2PAPI.TableFirst(tableFirms);
            // An empty or null nip connects to whichever firm TableFirst put first in FIRMY.
            if (string.IsNullOrEmpty(nip))
            {
                if (!R2PAPI.ConnectDaneX(R2PAPI.GetTableFieldAsInteger(tableFirms, "X_I")))
                {
                    R2PAPI.GetLastError(SB);
                    LogMessage(TracingLevel.ERROR, "Błąd: R2PAPICommon.OpenConnections [R2PAPI.ConnectDaneX]");
                    LogMessage(TracingLevel.ERROR, SB.ToString());
                    R2PAPI.LogoffUser(R2PlatnikUser);
                    R2PAPI.CloseAllTables();
                    return null;
                }
            }
            else
            {
                while (!R2PAPI.TableEOF(tableFirms))
                {
                    R2PAPI.GetTableFieldAsString(tableFirms, "NIP", SB);
                    // Dashes are removed from both sides, so an argument of 12-34 matches a stored
                    // 1234, and the reverse also holds.
                    if (nip.Replace("-", "") == SB.ToString().Replace("-", ""))
                    {
                        if (!R2PAPI.ConnectDaneX(R2PAPI.GetTableFieldAsInteger(tableFirms, "X_I")))
                        {
                            R2PAPI.GetLastError(SB);
                            LogMessage(TracingLevel.ERROR, "Błąd: R2PAPICommon.OpenConnections [R2PAPI.ConnectDaneX]");
                            LogMessage(TracingLevel.ERROR, SB.ToString());
                            R2PAPI.LogoffUser(R2PlatnikUser);
                            R2PAPI.CloseAllTables();
                            return null;
                        }
                        return true;
                    }
                    else
                        R2PAPI.TableNext(tableFirms);
                }
                // With no match, the user stays logged in and FIRMY stays open, so the caller
                // still needs CloseConnections.
                return false;
            }

            return true;
        }

        public static void CloseConnections(string R2PlatnikUser)
        {
            R2PAPI.LogoffUser(R2PlatnikUser);
            R2PAPI.CloseAllTables();
        }


        /// <summary>
        /// Zwraca true jeśli podany date to ostatni jej dzień, w przeciwnym razie flase
        /// </summary>
        public static bool IsLastDayOfMonth(DateTime date)
        {
            // Only the calendar date is checked. Any time on 29 February of a leap year gives 29
            // == 29 and returns true, while 28 February that year returns false.
            int daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
            return date.Day == daysInMonth;
        }

        public static DateTime GetMaxR2DateValue() => new DateTime(1899, 12, 30);

        public static DateTime GetMaxKIPDateValue() => new DateTime(9998, 12, 31);
    }
}
