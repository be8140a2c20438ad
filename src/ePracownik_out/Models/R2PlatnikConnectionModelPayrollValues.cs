/*
 * Carries the same session settings as R2PlatnikConnectionModel plus a period. Neither date is
 * nullable, so an unset one is DateTime.MinValue.
 */
using System;

namespace ePracownik_out.Models
{
    public class R2PlatnikConnectionModelPayrollValues
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public string Nip { get; set; }
    }
}
