using System.Collections.Generic;

namespace Contract
{
    /// <summary>
    /// Słownik parametru elementu kadrowego: pozycje podane wprost w Elements albo odczytywane
    /// zapytaniem Query (z bazy programu, gdy Bin, albo z bazy firmy).
    /// </summary>
    public class HRElementDictionaryDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Dictionary<int, string> Elements { get; set; } = new Dictionary<int, string>();
        public bool Bin { get; set; }
        public string Query { get; set; }
    }
}
