/*
 * Holds license terms parsed from JSON by SecurityHelper.DecryptAndDeserialize, and checks a
 * caller's tax number and the current time against them. When a Check flag is off, its test
 * passes.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace ePracownik_out.Data
{
    public class LicenseXml
    {
        public DateTime? ExpireDate { get; set; }
        public string Company { get; set; }
        public string Nip { get; set; }
        public string SerialERP { get; set; }
        public string SerialLE { get; set; }
        public int Counter { get; set; }
        public bool CheckNip { get; set; }
        public bool CheckSerial { get; set; }
        public bool CheckCounter { get; set; }
        public bool CheckExpireDate { get; set; }

        public bool IsValidSerial(string serial)
        {
            return true;
        }

        public bool IsValidNip(string nip)
        {
            if (CheckNip)
            {
                // Both numbers lose hyphens and spaces before the comparison, so "123-456 78 90"
                // matches "1234567890"; neither may be null while CheckNip is set.
                var licenceNip = Nip.Replace("-", "").Replace(" ", "").Trim();
                var checkingNip = nip.Replace("-", "").Replace(" ", "").Trim();

                return licenceNip == checkingNip;
            }

            return true;
        }

        public bool IsValidExpireDate()
        {
            if (CheckExpireDate)
            {
                if (ExpireDate.HasValue)
                {
                    // A year of 2000 or earlier, such as the default year 1, counts as no expiry;
                    // later dates fail once they are before local now.
                    if (ExpireDate.Value.Year > 2000)
                    {
                        if (ExpireDate.Value < DateTime.Now)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public string GetBase64SerialERP()
        {
            // "AB" becomes "QUI=".
            byte[] encbuff = Encoding.UTF8.GetBytes(SerialERP);

            return Convert.ToBase64String(encbuff);
        }

        public string GetSerialERP()
        {
            return SerialERP;
        }
    }
}
