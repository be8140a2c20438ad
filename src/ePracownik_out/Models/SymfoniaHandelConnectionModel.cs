/*
 * Holds SQL Server connection settings with a key and a period. StartDate and EndDate are strings,
 * so their format is left to the caller.
 */
namespace ePracownik_out.Models
{
    public class SymfoniaHandelConnectionModel
    {
        public string Server { get; set; }
        public string InitialCatalog { get; set; }
        public string UserMsSql { get; set; }
        public string PasswordMsSql { get; set; }
        public string Key { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
