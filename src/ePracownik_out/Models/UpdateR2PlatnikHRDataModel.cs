using System;
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Wartości składników kadrowych do zapisania w programie płacowym firmy wskazanej przez Nip.
    /// </summary>
    public class UpdateR2PlatnikHRDataModel
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public string Nip { get; set; }
        public string Key { get; set; }
        public List<HRData> HRDataCollection { get; set; } = new List<HRData>();
    }

    public class UpdateR2PlatnikHREventModel
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public string Nip { get; set; }
        public string Key { get; set; }
        public List<HREvent> HREventCollection { get; set; } = new List<HREvent>();
    }

    /// <summary>
    /// Godziny pracy pracowników do zapisania na kartach pracy programu płacowego.
    /// </summary>
    public class R2PUpdateWorkTimeModel
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public string Nip { get; set; }
        public string Key { get; set; }
        public List<R2PWorkTime> WorkTimeCollection { get; set; } = new List<R2PWorkTime>();
    }

    public class R2PWorkTime
    {
        public int ForeignId { get; set; }
        public List<R2PWorkTimeHours> Hours { get; set; } = new List<R2PWorkTimeHours>();
    }

    /// <summary>
    /// Te same godziny w podanych dniach; bez godzin - dzień wolny.
    /// </summary>
    public class R2PWorkTimeHours
    {
        public List<DateTime> Dates { get; set; } = new List<DateTime>();
        public bool IsHoliday { get; set; }
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
    }

    /// <summary>
    /// Dni kart pracy pracowników firmy wskazanej przez Nip od StartDate do FinishDate.
    /// </summary>
    public class R2PWorkTimePatternInstanceModel
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public string Nip { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
    }

    /// <summary>
    /// Definicje czasu pracy programu płacowego; połączenie sprawdza logowanie i firmę.
    /// </summary>
    public class R2PWorkTimePatternDefinitionModel
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public string Nip { get; set; }
    }
}
