/*
 * Holds the settings for one synchronization run: SQL Server location and credentials, ERP
 * credentials, and filters by roles, templates, an employee id range, explicit id lists, a key and
 * an optional last-synchronization time.
 */
using System;
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    public class ConnectionParamsModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string UserErp { get; set; }
        public string PasswordErp { get; set; }
        public List<string> Roles { get; set; }
        public string SynchronizationTemplates { get; set; }
        public int? EmployeeIdsFrom { get; set; }
        public int? EmployeeIdsTo { get; set; }
        /// <summary>
        /// These lists start empty, so ids can be added without a null check, though a setter can
        /// still assign null.
        /// </summary>
        public List<int> ComponentIds { get; set; } = new List<int>();
        public List<int> ComponentUCPIds { get; set; } = new List<int>();
        public List<int> EmployeeIds { get; set; } = new List<int>();
        public string Key { get; set; }
        public DateTime? LastSynchronizationTime { get; set; }

    }
}
