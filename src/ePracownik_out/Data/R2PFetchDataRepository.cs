/*
 * Declares a repository class with no members or state.
 */
using ePracownik_out.Logging;
using ePracownik_out.Models;
using System.Data.SqlClient;

namespace ePracownik_out.Data
{
    public class R2PFetchDataRepository
    {
        
    }
}
