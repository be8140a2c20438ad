/*
 * Data carriers for HR components, with no logic of their own. HRComponent pairs a synchronization
 * time with component definitions (HRComponentModel). Each definition may point to a dictionary
 * whose entries are HRDictionaryElementsModel. HRComponentValues pairs a synchronization time with
 * per-employee values (HRComponent2EmployeeModel). Both wrapper lists start empty, so callers can
 * add items at once, while the inner lists of HRComponentModel stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Składniki kadrowe z czasem synchronizacji.
    /// </summary>
    public class HRComponent
    {
        public DateTime LastSynchronizationTime { get; set; }
        public List<HRComponentModel> Values { get; set; } = new List<HRComponentModel>();
    }

    public class HRComponentModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PrintDescription { get; set; }
        public int ComponentType { get; set; }
        public List<int> Elements { get; set; }
        public int DictionaryId { get; set; }
        public string DictionaryName { get; set; }
        public List<HRDictionaryElementsModel> DictionaryElements { get; set; }
        public int Type { get; set; }
    }

    public class HRDictionaryElementsModel
    {
        public int IdERP { get; set; }
        public int Lp { get; set; }
        public string ElementName { get; set; }
        public string ElementShortcut { get; set; }
    }

    /// <summary>
    /// Wartości składników kadrowych pracowników z czasem synchronizacji.
    /// </summary>
    public class HRComponentValues
    {
        public DateTime LastSynchronizationTime { get; set; }
        public List<HRComponent2EmployeeModel> Values { get; set; } = new List<HRComponent2EmployeeModel>();
    }

    public class HRComponent2EmployeeModel
    {
        public int EmployeeId { get; set; }
        /// <summary>
        /// Nullable, unlike HRComponentId, so a value may carry no main component id at all.
        /// </summary>
        public int? HRMainComponentId { get; set; }
        public int HRComponentId { get; set; }
        public string Value { get; set; }
        public string DataIndex { get; set; }
        public string ValueIndex { get; set; }
        public DateTime Startdate { get; set; }
        /// <summary>
        /// Null leaves the end of the value's period open; Startdate, a plain DateTime, always has
        /// a value, DateTime.MinValue when unset.
        /// </summary>
        public DateTime? FinishDate { get; set; }
    }
}
