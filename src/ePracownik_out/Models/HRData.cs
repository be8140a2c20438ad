/*
 * Two plain records with no logic. HRData holds one employee component value with its period, its
 * OperationType code and result fields (Status, Error, ErrorStackMessage). HRUcpSettlement holds
 * one settlement row with its amount, order number and ERP identifier.
 */
using System;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Wartość składnika kadrowego pracownika. OperationType: 0 - wartość dopisana do ostatniego
    /// wiersza, 1 - nowy wiersz.
    /// </summary>
    public class HRData
    {
        public int EmployeeId { get; set; }
        public int EPracownikId { get; set; }
        public string ComponentName { get; set; }
        public string ParentComponentName { get; set; }
        public string Value { get; set; }
        public int DataIndex { get; set; }
        public int OperationType { get; set; }
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
        public bool Status { get; set; }
        public string Error { get; set; }
        public string ErrorStackMessage { get; set; }
    }

    /// <summary>
    /// Rozliczenie umowy zlecenia.
    /// </summary>
    public class HRUcpSettlement
    {
        public int EmployeeId { get; set; }
        public DateTime SettlementDate { get; set; }
        /// <summary>
        /// A decimal keeps the amount exact, without the rounding of binary floating point.
        /// </summary>
        public decimal TotalPayment { get; set; }
        public string OrderNumber { get; set; }
        public int SettlementIdErp { get; set; }
    }
}
