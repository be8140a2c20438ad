/*
 * Deploys and versions the database objects that the rest of the program reads: two KD tables, two
 * dbo views over employee data, and three triggers on KD.SKLADNIKI. DbUpgradeExecute opens one
 * connection and compares the stored version with DB_VERSION. Only on a mismatch does it run
 * CreateStructuresDefinition, which probes each object with CheckDbStructureExists and sends
 * CREATE or ALTER through UpgradeDb. The version is written last, so a run that fails partway
 * keeps the old value and the next call redeploys. No transaction spans the steps; each batch
 * commits on its own.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace ePracownik_out.Data
{
    public class DbHelper
    {
        /// <summary>
        /// These names are used only for the existence checks. The DDL below spells the names out
        /// again, so a rename has to change both places.
        /// </summary>
        public const string VIEW_1_NAME = "ePra_employee_config";
        public const string VIEW_2_NAME = "ePra_employee_config_base";
        public const string TABLE_1_NAME = "ePra_db_version";
        public const string TABLE_2_NAME = "ePra_LastTimestamp";
        public const string TRIGGER_1_NAME = "trSKLADNIKI_insert";
        public const string TRIGGER_2_NAME = "trSKLADNIKI_update";
        public const string TRIGGER_3_NAME = "trSKLADNIKI_delete";
        /// <summary>
        /// Any change to this value makes the next DbUpgradeExecute rerun the whole deployment on
        /// every database that holds a different value, because equality is the only test.
        /// </summary>
        public const string DB_VERSION = "1.0.3";//ZARZĄDZANIE WERSJĄ BAZY W CELU ICH LOGICZNYCH AKTUALIZACJI
        private string kipConnectionString;

        /// <summary>
        /// Selects which catalog view CheckDbStructureExists queries; values start at 1.
        /// </summary>
        private enum sqlStructureType
        {
            table = 1, view, trigger
        }

        /// <summary>
        /// Stores the string only; no connection is opened until DbUpgradeExecute runs.
        /// </summary>
        public DbHelper(string kipConnectionString)
        {
            this.kipConnectionString = kipConnectionString;
        }

        /// <summary>
        /// On an up-to-date database this costs only the existence check and the version read.
        /// Otherwise it redeploys every object and then stamps the version.
        /// </summary>
        public void DbUpgradeExecute()
        {
            using (SqlConnection con = new SqlConnection(kipConnectionString))
            {
                con.Open();
                if (!ValidateDbVersion(con))
                {
                    // Redeploys before writing the version, so if any batch throws, the version
                    // stays stale and the next run tries again. By then, tables created earlier
                    // are detected and skipped, and views and triggers switch to ALTER.
                    CreateStructuresDefinition(con);
                    UpdateDbVersion(con, "KD");
                }
            }
        }

        private void UpdateDbVersion(SqlConnection connection, string schema)
        {
            // Updates every row, with no WHERE clause. The table gets a single row when
            // CreateStructuresDefinition creates it. If the table exists but is empty, nothing is
            // stamped and every later call redeploys.
            string setVersion = string.Format(@"UPDATE {0}.{1} SET db_version = '{2}'", schema, TABLE_1_NAME, DB_VERSION);
            using (SqlCommand setVersionCommand = new SqlCommand(setVersion, connection))
            {
                setVersionCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns false when the table is missing, when it has no rows, or when the first row read
        /// differs from DB_VERSION. The empty string inserted at creation therefore always counts
        /// as outdated.
        /// </summary>
        private bool ValidateDbVersion(SqlConnection connection)
        {
            bool dbVersionOk = false;
            if (CheckDbStructureExists(TABLE_1_NAME, "KD", sqlStructureType.table, connection))
            {
                string sqlVersion = string.Format("SELECT db_version FROM KD.{0}", TABLE_1_NAME);
                using (SqlCommand versionCommand = new SqlCommand(sqlVersion, connection))
                {
                    using (SqlDataReader versionReader = versionCommand.ExecuteReader())
                    {
                        if (versionReader.Read())
                        {
                            // GetString would throw on NULL, but the column is declared NOT NULL
                            // in the definition below.
                            dbVersionOk = versionReader.GetString(0) == DB_VERSION;
                        }
                    }
                }
            }
            return dbVersionOk;
        }

        /// <summary>
        /// Counts matching rows in INFORMATION_SCHEMA.TABLES or INFORMATION_SCHEMA.VIEWS, or in
        /// sys.triggers for triggers. The trigger query ignores the schema argument, and callers
        /// pass an empty string for it.
        /// </summary>
        private bool CheckDbStructureExists(string structureName, string schema, sqlStructureType type, SqlConnection connection)
        {
            bool structureExists = false;
            string sqlCheckTable = "";
            switch (type)
            {
                case (sqlStructureType.table):
                    sqlCheckTable = string.Format(@"SELECT count(*) as exist FROM 
                        INFORMATION_SCHEMA.TABLES 
                        WHERE
                        TABLE_NAME = '{0}'
                        AND TABLE_SCHEMA = '{1}'", structureName, schema);
                    break;
                case (sqlStructureType.view):
                    sqlCheckTable = string.Format(@"SELECT count(*) as exist FROM 
                        INFORMATION_SCHEMA.VIEWS 
                        WHERE
                        TABLE_NAME = '{0}'
                        AND TABLE_SCHEMA = '{1}'", structureName, schema);
                    break;
                case (sqlStructureType.trigger):
                    sqlCheckTable = string.Format(@"SELECT count(*) as exist FROM 
                        sys.triggers
                        WHERE name = '{0}'", structureName);
                    break;
            }
            using (SqlCommand checkTableCommand = new SqlCommand(sqlCheckTable, connection))
            {
                using (SqlDataReader tableReader = checkTableCommand.ExecuteReader())
                {
                    if (tableReader.Read())
                    {
                        // Any count other than 1 gives false. That includes 0 and several
                        // same-named triggers in different schemas.
                        structureExists = tableReader.GetInt32(0) == 1;
                    }
                }
            }
            return structureExists;
        }

        /// <summary>
        /// Runs one batch with the command's default timeout. Exceptions are not caught here, so
        /// they reach DbUpgradeExecute and end the deployment at that step.
        /// </summary>
        private void UpgradeDb(string definition, SqlConnection connection)
        {
            using (SqlCommand comm = new SqlCommand(definition, connection))
            {
                comm.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deploys in a fixed order: version table, timestamp table, the two views, then the three
        /// triggers. The triggers write into the timestamp table, so it must exist first. Each view
        /// and trigger gets its own UpgradeDb call because SQL Server requires CREATE or ALTER VIEW
        /// and TRIGGER to be the only statement in a batch.
        /// </summary>
        private void CreateStructuresDefinition(SqlConnection connection)
        {
            string createOrAlterVariable = "";
            string structureDefinition = "";
            // When the table already exists, the ALTER text built here is never run, because only
            // the CREATE branch executes. An existing table keeps its columns and rows.
            createOrAlterVariable = (CheckDbStructureExists(TABLE_1_NAME, "KD", sqlStructureType.table, connection)) ? "ALTER " : "CREATE ";
            structureDefinition = createOrAlterVariable +
                @" TABLE [KD].[ePra_Db_Version](
	            [db_version] [varchar](20) NOT NULL
            ) ON [PRIMARY];";
            if (createOrAlterVariable.Contains("CREATE"))
            {
                // Inserted in the same batch as CREATE TABLE, so UpdateDbVersion later has exactly
                // one row to update. It holds no version until every structure is deployed.
                structureDefinition += "INSERT INTO [KD].[ePra_Db_Version] (db_version) VALUES('')";
                UpgradeDb(structureDefinition, connection);
            }

            createOrAlterVariable = (CheckDbStructureExists(TABLE_2_NAME, "KD", sqlStructureType.table, connection)) ? "ALTER " : "CREATE ";
            // Keyed on definition_id alone, so the table holds at most one row per component id.
            structureDefinition = createOrAlterVariable +
                @"TABLE [KD].[ePra_LastTimestamp](
	            [definition_id] [int] NOT NULL,
	            [last_modified] [datetime] NOT NULL,
	            [operation_type] [nchar](1) NOT NULL,
	            [object_type] [int] NOT NULL,
             CONSTRAINT [PK_ePra_LastTimestamp] PRIMARY KEY CLUSTERED 
            (
	            [definition_id] ASC
            )WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
            ) ON [PRIMARY]";
            if (createOrAlterVariable.Contains("CREATE"))//alter table dont have primary constraints
            {
                // As with the version table, an existing timestamp table is left untouched.
                UpgradeDb(structureDefinition, connection);
            }

            // Views always run: CREATE the first time, ALTER afterwards. Their definitions are
            // therefore refreshed on every redeploy.
            createOrAlterVariable = (CheckDbStructureExists(VIEW_1_NAME, "dbo", sqlStructureType.view, connection)) ? "ALTER " : "CREATE ";
            // Each e-Pracownik field joins KD.HRV_ITEMS on a component id looked up by name in
            // KD.SKLADNIKI, and on a row whose end_date has not passed. Several joins also require
            // that row to belong to the first component named 'Struktura organizacyjna'. Each name
            // lookup is a scalar subquery, so two components with the same name make the view fail
            // when queried. Manager and deputy ids are resolved through the dictionary element,
            // STElements, STEmployees.MainElement and PRACOWNICY.idCore. Only employees with
            // znaczniki >= 0 appear.
            structureDefinition = createOrAlterVariable +
                @"VIEW [dbo].[ePra_employee_config]
                AS
                SELECT   PRAC.id AS IdPracownika, Per.Surname AS Nazwisko, Per.Firstname AS Imie1, Per.SecondName AS Imie2, login.strvalue AS Login, loginAD.strvalue AS LoginAD, email.strvalue AS Email_pracownika, pesel.strvalue AS Pesel, 
                         elKierownik.wartosc AS Zaszeregowanie, prKier.id AS idKierownika, elZastepca.wartosc AS Zastepca, prZast.id AS idZastepcy, elZastepcaAktywny.wartosc AS zastepca_aktywny, elDzial.wartosc AS Dzial, 
                         dzial.element AS idDzialu, Per.BirthDate AS DataUrodzenia, PRAC.znaczniki, telefon.strvalue as telefon_komorkowy,
                        Wzorce = SUBSTRING(
						(
							SELECT ' | ' + W.Nazwa  AS [text()]
							FROM KD.VV_PRZYPISANIA_KADROWE ST1
							JOIN KD.VV_WZORCE W ON ST1.idWzorca = W.IdWzorca
							WHERE ST1.IdPracownika = PRAC.id AND GETDATE() BETWEEN ST1.DataOd AND ST1.DataDo
							FOR XML PATH ('')
						), 4, 1000)
                FROM     KD.PRACOWNICY AS PRAC LEFT OUTER JOIN
                         SSCommon.STEmployees AS Empl ON Empl.Id = PRAC.idCore LEFT OUTER JOIN
                         SSCommon.STPersons AS Per ON Per.Guid = Empl.PersonGuid LEFT OUTER JOIN
                         KD.HRV_ITEMS AS login ON PRAC.id = login.employee_id AND login.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Login (e-Pracownik)')) AND login.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = login.row_id) AND (end_date >= CURRENT_TIMESTAMP)) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS loginAD ON PRAC.id = loginAD.employee_id AND loginAD.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Login AD (e-Pracownik)')) AND loginAD.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = loginAD.row_id) AND (end_date >= CURRENT_TIMESTAMP)) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS dzial ON PRAC.id = dzial.employee_id AND dzial.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Dział (e-Pracownik)')) AND dzial.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = dzial.row_id) AND (end_date >= CURRENT_TIMESTAMP) AND (definition_id =
                             (SELECT        TOP (1) id
                             FROM            KD.SKLADNIKI
                             WHERE        (nazwa = 'Struktura organizacyjna')))) LEFT OUTER JOIN
                         KD.VV_ELEMENTY_SLOWNIKA AS elDzial ON dzial.element = elDzial.id_elementu LEFT OUTER JOIN
                         KD.VV_SLOWNIKI AS slDzial ON elDzial.id_slownika = slDzial.IdSlownika AND slDzial.nazwa = 'Dział' LEFT OUTER JOIN
                         KD.HRV_ITEMS AS kierownik ON PRAC.id = kierownik.employee_id AND kierownik.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Kierownik (e-Pracownik)')) AND kierownik.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = kierownik.row_id) AND (end_date >= CURRENT_TIMESTAMP) AND (definition_id =
                                                             (SELECT        TOP (1) id
                                                               FROM            KD.SKLADNIKI
                                                               WHERE        (nazwa = 'Struktura organizacyjna')))) LEFT OUTER JOIN
                         KD.VV_ELEMENTY_SLOWNIKA AS elKierownik ON kierownik.element = elKierownik.id_elementu LEFT OUTER JOIN
                         KD.VV_SLOWNIKI AS slKierownik ON elKierownik.id_slownika = slKierownik.IdSlownika AND slKierownik.nazwa = 'Pracownicy' LEFT OUTER JOIN
                         SSCommon.STElements AS empElKier ON elKierownik.id_elementu = empElKier.ElementId LEFT OUTER JOIN
                         SSCommon.STEmployees AS empKier ON empKier.MainElement = empElKier.Guid LEFT OUTER JOIN
                         KD.PRACOWNICY AS prKier ON prKier.idCore = empKier.Id AND prKier.znaczniki >= 0 LEFT OUTER JOIN
                         KD.HRV_ITEMS AS pesel ON PRAC.id = pesel.employee_id AND pesel.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'PESEL')) AND pesel.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = pesel.row_id) AND (end_date >= CURRENT_TIMESTAMP)) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS telefon ON PRAC.id = telefon.employee_id AND telefon.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Telefon komórkowy')) AND telefon.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = telefon.row_id) AND (end_date >= CURRENT_TIMESTAMP)) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS email ON PRAC.id = email.employee_id AND email.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Email (e-Pracownik)')) AND email.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = email.row_id) AND (end_date >= CURRENT_TIMESTAMP) AND (definition_id =
                                                             (SELECT        TOP (1) id
                                                               FROM            KD.SKLADNIKI
                                                               WHERE        (nazwa = 'Struktura organizacyjna')))) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS zastepca ON PRAC.id = zastepca.employee_id AND zastepca.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Zastępca (e-Pracownik)')) AND zastepca.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = zastepca.row_id) AND (end_date >= CURRENT_TIMESTAMP) AND (definition_id =
                                                             (SELECT        TOP (1) id
                                                               FROM            KD.SKLADNIKI
                                                               WHERE        (nazwa = 'Struktura organizacyjna')))) LEFT OUTER JOIN
                         KD.VV_ELEMENTY_SLOWNIKA AS elZastepca ON zastepca.element = elZastepca.id_elementu LEFT OUTER JOIN
                         KD.VV_SLOWNIKI AS slZastepca ON elZastepca.id_slownika = slZastepca.IdSlownika AND slZastepca.nazwa = 'Pracownicy' LEFT OUTER JOIN
                         SSCommon.STElements AS empElZast ON elZastepca.id_elementu = empElZast.ElementId LEFT OUTER JOIN
                         SSCommon.STEmployees AS empZast ON empZast.MainElement = empElZast.Guid LEFT OUTER JOIN
                         KD.PRACOWNICY AS prZast ON prZast.idCore = empZast.Id AND prZast.znaczniki >= 0 LEFT OUTER JOIN
                         KD.HRV_ITEMS AS zastepcaAktywny ON PRAC.id = zastepcaAktywny.employee_id AND zastepcaAktywny.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Zastępca aktywny (e-Pracownik)')) AND zastepcaAktywny.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = zastepcaAktywny.row_id) AND (end_date >= CURRENT_TIMESTAMP) AND (definition_id =
                                                             (SELECT        TOP (1) id
                                                               FROM            KD.SKLADNIKI
                                                               WHERE        (nazwa = 'Struktura organizacyjna')))) LEFT OUTER JOIN
                         KD.VV_ELEMENTY_SLOWNIKA AS elZastepcaAktywny ON zastepcaAktywny.element = elZastepcaAktywny.id_elementu LEFT OUTER JOIN
                         KD.VV_SLOWNIKI AS slZastepcaAktywny ON elZastepcaAktywny.id_slownika = slZastepcaAktywny.IdSlownika AND slZastepcaAktywny.nazwa = 'Pracownicy'
                WHERE    (PRAC.znaczniki >= 0)";
            // If this batch throws, the base view and the triggers are not deployed and the
            // version stays stale.
            UpgradeDb(structureDefinition, connection);

            // CommonRepository selects this view's columns by name, so renaming an alias here
            // breaks that query, while reordering the columns does not.
            createOrAlterVariable = (CheckDbStructureExists(VIEW_2_NAME, "dbo", sqlStructureType.view, connection)) ? "ALTER " : "CREATE ";
            // Wzorce uses FOR XML PATH('') to concatenate ' | ' plus each template name assigned
            // on the current date. SUBSTRING from position 4 then drops the leading
            // three-character separator. Example: A and B give ' | A | B', then 'A | B', capped at
            // 1000 characters. With no current assignment the result is NULL. Unlike the view
            // above, the department comes straight from STElements by element id.
            structureDefinition = createOrAlterVariable +
                @"VIEW [dbo].[ePra_employee_config_base]
            AS
            SELECT PRAC.id AS IdPracownika, Per.Surname AS Nazwisko, Per.Firstname AS Imie1, Per.SecondName AS Imie2, mail.strvalue AS Email, pesel.strvalue AS Pesel, Per.BirthDate AS DataUrodzenia, dzialElem.Title AS Dzial, 
                         dzialElem.ElementId AS IdDzialu, PRAC.znaczniki, telefon.strvalue as telefon_komorkowy,
                        Wzorce = SUBSTRING(
						(
							SELECT ' | ' + W.Nazwa  AS [text()]
							FROM KD.VV_PRZYPISANIA_KADROWE ST1
							JOIN KD.VV_WZORCE W ON ST1.idWzorca = W.IdWzorca
							WHERE ST1.IdPracownika = PRAC.id AND GETDATE() BETWEEN ST1.DataOd AND ST1.DataDo
							FOR XML PATH ('')
						), 4, 1000)
            FROM KD.PRACOWNICY AS PRAC LEFT OUTER JOIN
                         SSCommon.STEmployees AS Empl ON Empl.Id = PRAC.idCore LEFT OUTER JOIN
                         SSCommon.STPersons AS Per ON Per.Guid = Empl.PersonGuid LEFT OUTER JOIN
                         KD.HRV_ITEMS AS mail ON PRAC.id = mail.employee_id AND mail.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'E-mail pracownika')) AND mail.row_id =
                             (SELECT        TOP (1) id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = mail.row_id) AND (end_date >= CURRENT_TIMESTAMP)
                               ORDER BY id DESC) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS pesel ON PRAC.id = pesel.employee_id AND pesel.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Pesel')) AND pesel.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = pesel.row_id) AND (end_date >= CURRENT_TIMESTAMP)) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS telefon ON PRAC.id = telefon.employee_id AND telefon.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Telefon komórkowy')) AND telefon.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = telefon.row_id) AND (end_date >= CURRENT_TIMESTAMP)) LEFT OUTER JOIN
                         KD.HRV_ITEMS AS dzial ON PRAC.id = dzial.employee_id AND dzial.definition_id =
                             (SELECT        id
                               FROM            KD.SKLADNIKI
                               WHERE        (nazwa = 'Dział')) AND dzial.row_id =
                             (SELECT        id
                               FROM            KD.HRV_ROWS
                               WHERE        (id = dzial.row_id) AND (end_date >= CURRENT_TIMESTAMP)) LEFT OUTER JOIN
                         SSCommon.STElements AS dzialElem ON dzialElem.ElementId = dzial.element
            WHERE (PRAC.znaczniki >= 0)";
            // The base view is the one CommonRepository reads for template filtering.
            UpgradeDb(structureDefinition, connection);

            // The three triggers record each change to KD.SKLADNIKI in KD.ePra_LastTimestamp, with
            // the current time, object_type 0 and operation 'C', 'U' or 'D'. They read the whole
            // inserted or deleted set, so a multi-row statement adds one row per affected
            // component.
            createOrAlterVariable = (CheckDbStructureExists(TRIGGER_1_NAME, "", sqlStructureType.trigger, connection)) ? "ALTER " : "CREATE ";
            structureDefinition = createOrAlterVariable +
            @"trigger [KD].[trSKLADNIKI_insert]
            ON [KD].[SKLADNIKI]
            AFTER insert
            As    
            BEGIN
	            insert into [KD].[ePra_LastTimestamp] (definition_id, last_modified, operation_type, object_type) select 
	            id, getdate(), 'C', 0 from inserted 	
            END;";
            UpgradeDb(structureDefinition, connection);
            // ENABLE TRIGGER runs in its own batch, so it is not part of the trigger body.
            UpgradeDb("ALTER TABLE [KD].[SKLADNIKI] ENABLE TRIGGER [trSKLADNIKI_insert]", connection);

            // Deletes the existing object_type 0 row for each updated id before inserting a fresh
            // 'U' row. The table thus keeps only the latest change per component, and the insert
            // does not collide with that row on the definition_id key.
            createOrAlterVariable = (CheckDbStructureExists(TRIGGER_2_NAME, "", sqlStructureType.trigger, connection)) ? "ALTER " : "CREATE ";
            structureDefinition = createOrAlterVariable +
            @"trigger [KD].[trSKLADNIKI_update]
            ON [KD].[SKLADNIKI]
            AFTER update
            As    
            BEGIN
	            delete from [KD].[ePra_LastTimestamp] 
	            where definition_id in (select id from inserted) and object_type = 0 --skladniki

	            insert into [KD].[ePra_LastTimestamp] (definition_id, last_modified, operation_type, object_type) select 
	            id, getdate(), 'U', 0 from inserted 	
            END;";
            UpgradeDb(structureDefinition, connection);
            // This runs after every deployment, so the trigger ends up enabled whatever its state
            // was before.
            UpgradeDb("ALTER TABLE [KD].[SKLADNIKI] ENABLE TRIGGER [trSKLADNIKI_update]", connection);

            // Reads deleted instead of inserted and leaves a 'D' row for each removed component.
            // Readers of the timestamp table still see the removal after the component itself is
            // gone.
            createOrAlterVariable = (CheckDbStructureExists(TRIGGER_3_NAME, "", sqlStructureType.trigger, connection)) ? "ALTER " : "CREATE ";
            structureDefinition = createOrAlterVariable +
            @"trigger [KD].[trSKLADNIKI_delete]
            ON [KD].[SKLADNIKI]
            AFTER delete
            As    
            BEGIN
	            delete from [KD].[ePra_LastTimestamp] 
	            where definition_id in (select id from deleted) and object_type = 0 --skladniki

	            insert into [KD].[ePra_LastTimestamp] (definition_id, last_modified, operation_type, object_type) select 
	            id, getdate(), 'D', 0 from deleted 	
            END;";
            UpgradeDb(structureDefinition, connection);
            // Last step of the deployment. Only after it returns does DbUpgradeExecute write the
            // new version.
            UpgradeDb("ALTER TABLE [KD].[SKLADNIKI] ENABLE TRIGGER [trSKLADNIKI_delete]", connection);

        }
    }
}
