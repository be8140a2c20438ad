/*
 * Carries the arguments that R2PAPICommon.OpenConnections takes. The EventInstances variant adds a
 * StartDate. When Nip is passed to OpenConnections, an empty value selects the first firm.
 */
using System;

namespace ePracownik_out.Models
{
    public class R2PlatnikConnectionModelEventInstances
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public DateTime StartDate { get; set; }
        public string Nip { get; set; }
    }

    public class R2PlatnikConnectionModel
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public string Nip { get; set; }
    }
}
