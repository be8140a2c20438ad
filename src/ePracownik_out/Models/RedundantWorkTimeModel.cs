using System;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Work time moved between days inside a pattern and calendar, between Data_poc and Data_kon.
    /// </summary>
    public class RedundantWorkTimeModel
    {
        public int Wzorzec { get; set; }
        public int Kalendarz { get; set; }
        public DateTime Data_poc { get; set; }
        public DateTime Data_kon { get; set; }
        /// <summary>
        /// Poc and Kon are kept as integers paired with the start and end dates.
        /// </summary>
        public int Poc { get; set; }
        public int Kon { get; set; }


        /// <summary>
        /// Ilość dni w ramach wzorca, na które przypada dany czas pracy przełożony
        /// </summary>
        public int IloscWzorcow { get; set; }
    }
}
