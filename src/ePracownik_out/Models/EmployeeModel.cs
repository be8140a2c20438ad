/*
 * Holds one employee record under Polish names: personal data, a position, and four levels of
 * organizational unit, each as a name plus an integer id, followed by three lowercase properties
 * foreignId, name and login.
 */
namespace ePracownik_out.Models
{
    public class EmployeeModel
    {
        public int IdPracownika { get; set; }
        public bool Archiwalny   { get; set; }
        public string Nazwisko { get; set; }
        public string Imie1 { get; set; }
        public string Imie2 { get; set; }
        public string Konto { get; set; }
        public string Pesel { get; set; }
        public string TytulZawodowy { get; set; }
        public string StopienNaukowy { get; set; }        
        /// <summary>
        /// This date is kept as a string, so its format is whatever the code filling the model
        /// writes.
        /// </summary>
        public string DataStopniaZawodowego { get; set; }
        public bool Doktorant { get; set; }
        public string Stanowisko { get; set; }
        /// <summary>
        /// Integer ids are 0 when nothing sets them.
        /// </summary>
        public int StanowiskoId { get; set; }
        public string Komorka1 { get; set; }
        public int Komorka1Id { get; set; }
        public string Komorka2 { get; set; }
        public int Komorka2Id { get; set; }
        public string Komorka3 { get; set; }
        public int Komorka3Id { get; set; }
        public string Komorka4 { get; set; }
        public int Komorka4Id { get; set; }
        /// <summary>
        /// Identyfikator, nazwa i skrót działu odczytane przez ImportRepository.GetEmployees.
        /// </summary>
        public int foreignId { get; set; }
        public string name { get; set; }
        public string login { get; set; }
    }
}
