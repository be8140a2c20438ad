/*
 * Builds SQL Server connection strings that use SQL authentication. The server, database, login
 * and password come either from request models or from web.config appSettings. Every
 * GetERPConnectionString overload copies the same four properties into a
 * SqlConnectionStringBuilder. The overloads differ only in the model type they accept, so each new
 * model type needs its own overload. The appSettings accessors each read one key and return null
 * when that key is absent.
 */
using System.Data.SqlClient;
using System.Web;
using System.Web.Configuration;
using ePracownik_out.Models;

namespace ePracownik_out.Data
{
    public class ConnectionStringHelper
    {
        /// <summary>
        /// Server maps to DataSource and InitialCatalog to the database. The builder quotes any
        /// value that contains separators such as ';', so the value stays a single keyword.
        /// </summary>
        public static string GetERPConnectionString(ConnectionParamsModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;
        }

        /// <summary>
        /// For equal field values this gives exactly the same string as the overload above.
        /// </summary>
        public static string GetERPConnectionString(HRDefinitionDataModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;

        }
        /// <summary>
        /// The event instance model supplies the same four connection fields.
        /// </summary>
        public static string GetERPConnectionString(HREventInstanceModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;

        }
        /// <summary>
        /// Same mapping, taken from the delete-event model.
        /// </summary>
        public static string GetERPConnectionString(HRDeleteEventModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;

        }

        public static string GetERPConnectionString(UpdateHRUcpSettlementModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;

        }

        public static string GetERPConnectionString(WorkTimePatternInstanceModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;

        }

        public static string GetERPConnectionString(WorkTimePatternDefinitionModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;

        }
        /// <summary>
        /// Payroll connections use the same SQL-login mapping; no integrated security is set in any
        /// overload.
        /// </summary>
        public static string GetERPConnectionString(PayrollConnectionModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;
        }


        public static string GetERPConnectionString(SymfoniaHandelConnectionModel connectionParams)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = connectionParams.UserMsSql,
                Password = connectionParams.PasswordMsSql,
                InitialCatalog = connectionParams.InitialCatalog,
                DataSource = connectionParams.Server
            };

            return builder.ConnectionString;
        }

        /// <summary>
        /// Pairs the SqlUser and SqlPassword credentials with the SymfDatabase and SymfServer
        /// target. SymfUser and SymfPassword are not used here. Settings are read again on each
        /// call; nothing is cached in this class.
        /// </summary>
        public static string GetConnectionStringFromWebConfig()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                UserID = SqlUser(),
                Password = SqlPassword(),
                InitialCatalog = SymfDatabase(),
                DataSource = SymfServer()
            };

            return builder.ConnectionString;
        }

        /// <summary>
        /// These accessors return the raw appSettings string, or null for a missing key, with no
        /// trimming or checks.
        /// </summary>
        public static string SymfUser()
        {
            return WebConfigurationManager.AppSettings["SymfUser"];
        }
        public static string SymfPassword()
        {
            return WebConfigurationManager.AppSettings["SymfPassword"];
        }
        public static string SymfDatabase()
        {
            return WebConfigurationManager.AppSettings["SymfDatabase"];
        }
        public static string SymfServer()
        {
            return WebConfigurationManager.AppSettings["SymfServer"];
        }
        /// <summary>
        /// SqlUser and SqlPassword supply the login for GetConnectionStringFromWebConfig.
        /// </summary>
        public static string SqlUser()
        {
            return WebConfigurationManager.AppSettings["SqlUser"];
        }
        public static string SqlPassword()
        {
            return WebConfigurationManager.AppSettings["SqlPassword"];
        }
    }
}
