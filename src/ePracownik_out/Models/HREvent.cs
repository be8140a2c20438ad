/*
 * Event data for the HR system, with no logic. HREvent is one event to write, with result fields.
 * HREventDelete names an event to remove by employee and Guid. HREventDefinition describes an
 * event type with a list of Conflicts ids. HREventInstance is an existing event read back with its
 * dates.
 */
using System;
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Zdarzenie kadrowe zapisywane do systemu; Start i Finish w milisekundach czasu uniksowego.
    /// </summary>
    public class HREvent
    {
        public int EmployeeId { get; set; }
        /// <summary>
        /// Nullable, so an event may be sent without this id.
        /// </summary>
        public int? DeputyId { get; set; }
        public string EventName { get; set; }
        /// <summary>
        /// 0 - zdarzenie dzienne, 1 - godzinowe.
        /// </summary>
        public int EventType { get; set; }
        public long Start { get; set; }
        public long Finish { get; set; }
        public Guid Guid { get; set; }
        public bool Status { get; set; }
        public string Error { get; set; }
    }

    public class HREventDelete
    {
        public int EmployeeId { get; set; }
        public Guid Guid { get; set; }
        public bool Status { get; set; }
    }

    public class HREventDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Shortcut { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null unless a caller assigns null.
        /// </summary>
        public List<int> Conflicts { get; set; } = new List<int>();
    }

    public class HREventInstance
    {
        public int EmployeeId { get; set; }
        public int EventDefinitionId { get; set; }
        public Guid EventGuid { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
    }
}
