/*
 * Request parameters for reading from the HR system, with no logic or defaults. Most classes carry
 * a key with explicit SQL Server connection fields. The per-employee period requests carry only
 * the key, an employee and the period. Unset DateTime fields therefore read as DateTime.MinValue
 * and unset strings as null.
 */
using System;
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Połączenie z bazą systemu kadrowego dla definicji zdarzeń i czyszczenia czasu pracy.
    /// </summary>
    public class HRDefinitionDataModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
    }

    /// <summary>
    /// Zdarzenia pracowników od StartDate; LastSynchronizationTime zawęża do zmienionych.
    /// </summary>
    public class HREventInstanceModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? LastSynchronizationTime { get; set; }
        public string SynchronizationTemplates { get; set; }
    }

    /// <summary>
    /// Zdarzenia jednego pracownika w okresie; połączenie z web.config.
    /// </summary>
    public class HREventInstanceInPeriod
    {
        public string Key { get; set; }
        public int EmployeeId { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// A plain DateTime, so if the caller never sets it, it is DateTime.MinValue and lies
        /// before any real StartDate.
        /// </summary>
        public DateTime FinishDate { get; set; }
    }

    /// <summary>
    /// Godziny pracy jednego pracownika w okresie; połączenie z web.config.
    /// </summary>
    public class WorkTimeForEmployeeModel
    {
        public string Key { get; set; }
        public int EmployeeId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
    }

    /// <summary>
    /// Same fields as HREventInstanceModel, used for work-time pattern instances instead of events.
    /// </summary>
    public class WorkTimePatternInstanceModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? LastSynchronizationTime { get; set; }
        public string SynchronizationTemplates { get; set; }
    }

    /// <summary>
    /// Unlike the instance requests it has no StartDate, only the optional LastSynchronizationTime.
    /// </summary>
    public class WorkTimePatternDefinitionModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
        public DateTime? LastSynchronizationTime { get; set; }
    }

    /// <summary>
    /// The only request here with both StartDate and FinishDate beside the connection fields, so
    /// its period is bounded on both ends.
    /// </summary>
    public class PayrollConnectionModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public DateTime? LastSynchronizationTime { get; set; }
        public string SynchronizationTemplates { get; set; }
    }
}
