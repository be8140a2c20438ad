/*
 * Write requests to the HR system. Each class pairs login data and a key with a list of items to
 * save: component values, settlements, events, events to delete or work time. All the lists start
 * empty, not null. Only the settlement and delete requests carry SQL Server credentials beside the
 * ERP login.
 */
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Wartości składników kadrowych do zapisania przez SDK systemu kadrowego.
    /// </summary>
    public class UpdateHRDataModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserErp { get; set; }
        public string PasswordErp { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Each HRData item also has its own Status and Error fields beside the value.
        /// </summary>
        public List<HRData> HRDataCollection { get; set; } = new List<HRData>();
    }

    public class UpdateHRUcpSettlementModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserErp { get; set; }
        public string PasswordErp { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
        public List<HRUcpSettlement> HRUcpSettlementCollection { get; set; } = new List<HRUcpSettlement>();
    }

    public class UpdateHREventModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserErp { get; set; }
        public string PasswordErp { get; set; }
        public string Key { get; set; }
        public List<HREvent> HREventCollection { get; set; } = new List<HREvent>();
    }

    public class HRDeleteEventModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserErp { get; set; }
        public string PasswordErp { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Holds HREventDelete items, which identify events by employee and Guid rather than by
        /// dates.
        /// </summary>
        public List<HREventDelete> HREventCollection { get; set; } = new List<HREventDelete>();
    }

    public class UpdateWorkTimeModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserErp { get; set; }
        public string PasswordErp { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Each WorkTimeModel in the list itself groups periodic patterns, day patterns and hours.
        /// </summary>
        public List<WorkTimeModel> WorkTimeCollection { get; set; } = new List<WorkTimeModel>();
    }
}
