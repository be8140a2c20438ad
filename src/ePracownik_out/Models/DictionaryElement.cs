/*
 * Pairs an integer Id with an OrderNumber kept as text.
 */
namespace ePracownik_out.Models
{
    public class DictionaryElement
    {
        public int Id { get; set; }
        public string OrderNumber { get; set; }
    }
}
