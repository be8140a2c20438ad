using System;
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Czas pracy pracowników: wzorce okresowe (z przesunięciem i priorytetem), wzorce dnia i
    /// godziny pracy w poszczególnych dniach.
    /// </summary>
    public class WorkTimeModel
    {
        public List<WorkTimePeriodicPattern> PeriodicPatterns { get; set; } = new List<WorkTimePeriodicPattern>();
        public List<WorkTimeDayPattern> DayPatterns { get; set; } = new List<WorkTimeDayPattern>();
        public List<WorkTimeHour> Hours { get; set; } = new List<WorkTimeHour>();
    }

    public class WorkTimePeriodicPattern
    {
        public int EmployeeId { get; set; }
        public int PatternId { get; set; }
        public DateTime PatternStartDate { get; set; }
        public DateTime PatternFinishDate { get; set; }
        /// <summary>
        /// Dzień tygodnia początku cyklu: (dzień &lt;&lt; 8) | (7 - dzień), dzień 1 - poniedziałek
        /// .. 7 - niedziela, np. 262 - poniedziałek; 0 - pierwszy dzień okresu.
        /// </summary>
        public int Offset { get; set; }
        public int Priority { get; set; }
        public bool Status { get; set; }
        public string Error { get; set; }
    }

    public class WorkTimeDayPattern
    {
        public int EmployeeId { get; set; }
        public int PatternId { get; set; }
        public DateTime PatternStartDate { get; set; }
        public DateTime PatternFinishDate { get; set; }
        public int Priority { get; set; }
        public bool Status { get; set; }
        public string Error { get; set; }
    }

    public class WorkTimeHour
    {
        public int EmployeeId { get; set; }
        public DateTime Day { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime FinishTime { get; set; }
        /// <summary>
        /// Nazwa rodzaju czasu pracy.
        /// </summary>
        public string WorkTimeType { get; set; }
        public bool Status { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Godziny pracy jednego dnia w systemie kadrowym.
    /// </summary>
    public class WorkTimeForEmployee
    {
        public int EmployeeId { get; set; }
        public DateTime Day { get; set; }
        public bool IsWorkingDay { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? FinishDate { get; set; }
    }

    /// <summary>
    /// Wynik zapisu czasu pracy jednego pracownika do programu płacowego.
    /// </summary>
    public class WorkTimeImportResult
    {
        public int ForeignId { get; set; }
        public List<WorkTimeImportStatus> Statuses { get; set; } = new List<WorkTimeImportStatus>();
    }

    public class WorkTimeImportStatus
    {
        public DateTime Date { get; set; }
        public bool Status { get; set; }
    }

    /// <summary>
    /// Definicje czasu pracy: wzorce dnia, wzorce okresowe (cykle wzorców dnia) i rodzaje czasu
    /// pracy.
    /// </summary>
    public class WorkTimeDefinitionModel
    {
        public DateTime LastSynchronizationTime { get; set; }
        public List<WorkTimeDayPatternDefinition> DayPatterns { get; set; } = new List<WorkTimeDayPatternDefinition>();
        public List<WorkTimePeriodicPatternDefinition> PeriodicPatterns { get; set; } = new List<WorkTimePeriodicPatternDefinition>();
        public List<WorkTimeTypeDefinition> WorkTimeTypes { get; set; } = new List<WorkTimeTypeDefinition>();
    }

    public class WorkTimeDayPatternDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsWorkingDay { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// Godziny zmiany (koniec wcześniejszy niż początek - następnego dnia); rodzaj czasu pracy.
        /// </summary>
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? FinishTime { get; set; }
        public string WorkTimeType { get; set; }
    }

    /// <summary>
    /// Wzorzec okresowy: kolejne dni cyklu jako identyfikatory wzorców dnia.
    /// </summary>
    public class WorkTimePeriodicPatternDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<int> DayPatternIds { get; set; } = new List<int>();
    }

    public class WorkTimeTypeDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Dni karty pracy programu płacowego o tych samych godzinach: także rodzaj dnia (klucz
    /// R2HRComponentsHelper.WorkTimeDayPatternsForNominalWorkTime) i czas pracy w minutach.
    /// </summary>
    public class R2PWorkTimeDays : R2PWorkTimeHours
    {
        public int DayPattern { get; set; }
        public int Minutes { get; set; }
    }
}
