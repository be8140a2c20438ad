namespace ePracownik_out.Data.Base
{
    /// <summary>
    /// Generator zapytań; ImportRepository.3 importuje jego statyczne składowe, z których żadna
    /// nie jest dziś używana.
    /// </summary>
    public static class QueryGen
    {
    }
}
