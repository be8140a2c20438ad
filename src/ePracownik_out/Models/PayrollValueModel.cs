/*
 * ActionType names the operation for a payroll value, and PayrollValueModel carries one such value
 * with its dates, codes and amounts. Neither type has logic.
 */
using System;

namespace ePracownik_out.Models
{
    public enum ActionType
    {
        /// <summary>
        /// Members keep the default enum numbering: create is 0, update 1, delete 2. An action
        /// field left unset therefore reads as create.
        /// </summary>
        create,
        update,
        delete
    }

    /// <summary>
    /// Wartość płacowa. Pola pisane małą literą opisują kwalifikacje płacowe z systemu kadrowego,
    /// pozostałe - składniki list płac.
    /// </summary>
    public class PayrollValueModel
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public int forgeinIdOperation { get; set; }
        public int foregnWorkingDayId { get; set; }
        public string templateName { get; set; }
        public string workingCode { get; set; }
        public decimal value { get; set; }
        public ActionType action { get; set; }
        public bool WorkOut { get; set; }

        public int EmployeeId { get; set; }
        public int PayrollComponentId { get; set; }
        public int PeriodId { get; set; }
        public string PeriodName { get; set; }
        public DateTime BasePeriodDate { get; set; }
        public DateTime TaxPeriodDate { get; set; }
        public DateTime zusPeriodDate { get; set; }
        /// <summary>
        /// A double here, while the value field above is a decimal.
        /// </summary>
        public double PayrollComponentValue { get; set; }
    }
}
