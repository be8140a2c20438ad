/*
 * Bundles the R2PAPI session settings, meaning config path, user, password and NIP, with a key and
 * a list of HREventDelete items that starts empty.
 */
using ePracownik_out.R2Platnik;
using System.Collections.Generic;

namespace ePracownik_out.Models
{
    public class R2PHRDeleteEventModel
    {
        public string R2PlatnikConfigPath { get; set; }
        public string R2PlatnikUser { get; set; }
        public string R2PlatnikPassword { get; set; }
        public string Nip { get; set; }
        public string Key { get; set; }
        public List<HREventDelete> HREventCollection { get; set; } = new List<HREventDelete>();
    }
}
