/*
 * Reads HR data from an SQL Server database, reached through a connection string passed into each
 * call, and maps the rows into model objects: employees with their groups, organizational units,
 * departments, HR components, event definitions with their conflicts, event instances and daily
 * work times. GetEmployeesConfiguration checks whether a named row exists in KD.SKLADNIKI and then
 * picks one of two employee queries. Each query appends a role-dependent tail to a fixed SELECT:
 * HRManager gets every row, Manager gets his subordinates (optionally narrowed by a
 * synchronization template), and anyone else gets only his own row. The flat rows are then folded
 * into groups with member and manager entries. Each method opens and disposes its own connection,
 * so calls share no database state.
 */
using ePracownik_out.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace ePracownik_out.Data
{
    public partial class ImportRepository
    {
        readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient();

        readonly string blockedEmployee = "[blocked]";
        public ImportRepository()
        {
            // Five minutes (0 hours, 5 minutes, 0 seconds). HttpClient only accepts a Timeout
            // change before its first request, so this has to stay in the constructor.
            client.Timeout = new TimeSpan(0, 5, 0);
        }

        /// <summary>
        /// The roles list carries role names, and for Manager and plain employees its last entry
        /// must be the caller's numeric employee id, for example ["Manager", "42"]. An empty
        /// synchronizationTemplates means no template filter. With a null value, the Manager branch
        /// of either query throws a NullReferenceException when it reads Length.
        /// </summary>
        public async Task<ExportUsersModel> GetEmployeesConfiguration(string kipConnectionString,List<string> roles, string synchronizationTemplates)
        {
            try
            {
                // When the component row exists, employees and groups come from the
                // organizational-structure tables, and the groups carry composite ids. Otherwise
                // they come from the KD employee-group view, and the groups carry only plain ids.
                if (IsComponentExist("Struktura organizacyjna", kipConnectionString))
                {
                    return await GetEmployeesFromOrganisationStructure(kipConnectionString,roles, synchronizationTemplates);
                }
                else
                {
                    return await GetEmployees(kipConnectionString, roles, synchronizationTemplates);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs one query ordered by name and turns each row into an OrganizationalStructureModel.
        /// The list is empty when the table has no rows.
        /// </summary>
        public async Task<List<OrganizationalStructureModel>> GetOrganizationalStructure(string kipConnectionString)
        {
            List<OrganizationalStructureModel> toImport = new List<OrganizationalStructureModel>();

            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                // The ISNULL defaults are needed because SqlDataReader.GetString throws on DBNull,
                // so a single null column would abort the whole read.
                string organizationalStructureSql = "SELECT id, ISNULL(nazwa , '') as nazwa, ISNULL(id_stnad , '') as id_stnad, ISNULL(opis , '') as opis FROM Kadry.dbo.dss_struktd order by nazwa";
                SqlCommand command = new SqlCommand(organizationalStructureSql, sqlCon);
                // The value is in seconds. Every query in this class uses the same 120-second
                // limit, which is separate from the HttpClient timeout.
                command.CommandTimeout = 120;
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        toImport.Add(new OrganizationalStructureModel(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3)));
                    }
                }
            }

            return toImport;
        }

        /// <summary>
        /// This public overload is told apart from the private three-argument GetEmployees by its
        /// parameter list. It reads departments: the id goes to foreignId, the name to name, and
        /// the short name to login. DISTINCT drops fully identical rows.
        /// </summary>
        public async Task<List<EmployeeModel>> GetEmployees(string kipConnectionString)
        {
            List<EmployeeModel> toImport = new List<EmployeeModel>();

            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                string departmentsSql = "SELECT distinct d.id, ISNULL(d.nazwa , '') as nazwa, ISNULL(d.skrot , '') as skrot FROM KD.DEPARTMENTS d";
                SqlCommand command = new SqlCommand(departmentsSql, sqlCon);
                command.CommandTimeout = 120;
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        toImport.Add(new EmployeeModel { foreignId = reader.GetInt32(0), name = reader.GetString(1), login = reader.GetString(2) });
                    }
                }
            }

            return toImport;
        }

        /// <summary>
        /// Builds a single SQL string in three steps: the base query, then a tail chosen by role,
        /// then always the same ORDER BY at the end. It executes the query, maps each row to an
        /// ImportModel, and passes the list to GetGroupsByCompositeId.
        /// </summary>
        async private Task<ExportUsersModel> GetEmployeesFromOrganisationStructure(string kipConnectionString, List<string> roles, string synchronizationTemplates)
        {
            List<ImportModel> toImport = new List<ImportModel>();

            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                // Each position assignment (dss_slodp) whose validity window covers today is
                // joined to its parent unit vdd and down to KD.Pracownicy. The contract comes from
                // a left join on the contract valid today. The fixed dates stand in for missing
                // contract dates so that GetDateTime never sees DBNull. Subquery m matches only
                // when this row's own dd.przelozony is 2. Subquery d matches only when
                // vdd.id_przell is set. Missing bounds in the final WHERE are treated as open
                // through coalesce. The text ends inside a WHERE clause, which is why every tail
                // starts with " and" or " order by".
                string getOrganizationalStructureEmployeesSql = "SELECT ps.id, ISNULL(ps.imie, '') as imie, ISNULL(ps.nazwisko , '') as nazwisko, ISNULL(pz.typ_pz , '') as typ_pz, ISNULL(pp.pesel,'') as pesel" +
                    ",ISNULL(pz.email, '') as email, ISNULL(pz.Guid, '') as guid" +
                    ",ISNULL(pz.data_od, '1990-01-01') as date_od, ISNULL(pz.data_do, '2055-05-05') as date_do" +
                    ",vdd.id as id_erp_grupy, ISNULL(vdd.nazwa, '') as name_erp_grupy" +
                    ",ISNULL(m.erp_id_manager, 0) as id_erp_manager, ISNULL(d.erp_id_deputy, 0) as id_erp_deputy" +
                    " FROM KADRY.dbo.dss_slodp dd" +
                    " LEFT JOIN Kadry.dbo.dss_struktd vdd on vdd.id = dd.id_parent" +
                    " JOIN kadry.dbo.def_stanowisk d1 on d1.id = dd.stanowisko" +
                    " join kadry.dbo.prc_pracow p1 on p1.stanowisko_id = d1.id" +
                    " JOIN kadry.dbo.prc_dane pd on pd.id = p1.prc_dane_id" +
                    " JOIN KD.Pracownicy ps on ps.id = pd.kdstruct" +
                    " left join kadry.dbo.prc_umowy pz on ps.id = pz.pracownik and  cast(getdate() as date) >= pz.data_od and (cast(getdate() as date) <= pz.data_do or pz.data_do is null)" +
                    " left join kadry.dbo.prc_dane pp on ps.id = pp.kdstruct" +
                    " left join" +
                    " (" +
                    " select ps.id as erp_id_manager, dd.id_parent as group_id " +
                    " from KADRY.dbo.dss_slodp dd" +
                    " join kadry.dbo.def_stanowisk d1 on d1.id = dd.stanowisko" +
                    " join kadry.dbo.prc_pracow p1 on p1.stanowisko_id = d1.id" +
                    " JOIN kadry.dbo.prc_dane pd on pd.id = p1.prc_dane_id" +
                    " JOIN KD.Pracownicy ps on ps.id = pd.kdstruct" +
                    " )m on m.group_id = vdd.id and dd.przelozony = 2" +
                    " left join" +
                    " (" +
                    " select ps.id as erp_id_deputy, dd.id_parent as group_id" +
                    " from KADRY.dbo.dss_slodp dd" +
                    " join kadry.dbo.def_stanowisk d1 on d1.id = dd.stanowisko" +
                    " join kadry.dbo.prc_pracow p1 on p1.stanowisko_id = d1.id" +
                    " JOIN kadry.dbo.prc_dane pd on pd.id = p1.prc_dane_id" +
                    " JOIN KD.Pracownicy ps on ps.id = pd.kdstruct" +
                    " )d on d.group_id = vdd.id and vdd.id_przell is not null" +
                    " where vdd.id is not null and vdd.id != '' and cast(convert(varchar(8), getdate(), 112) as date) >= coalesce(cast(dd.data_od as date),'1990-01-01') " +
                    "and cast(convert(varchar(8), getdate(), 112) as date) <= coalesce(cast(dd.data_do as date),'2055-05-05')";

                // managerId stays 0 unless the Manager branch sets it. The parameter is always
                // added, and SQL Server accepts parameters that the command text never references,
                // so the other branches are not affected.
                int managerId = 0;
                // HRManager is checked first, so a list holding both HRManager and Manager gets
                // the full list. A list holding neither falls through to the employee branch.
                if (roles.Contains("HRManager"))//HRManager ma dostęp do wszystkich kategorii podległości
                {
                    // Inserting at Length is an append. This branch adds only the ordering.
                    getOrganizationalStructureEmployeesSql = getOrganizationalStructureEmployeesSql.Insert(getOrganizationalStructureEmployeesSql.Length, " order by ps.nazwisko, ps.imie, vdd.nazwa");
                }

                else if (roles.Contains("Manager"))
                {
                    // Like Employee, the Manager passes his own employee id as the last role entry.
                    managerId = Int32.Parse(roles.Last());
                    // Keeps only the ps.id values of rows t1 whose computed manager_id equals
                    // @managerId. Here the manager and deputy windows are checked against today,
                    // which the base query does not do. The left join to t2 together with
                    // "t2.managerId is null" keeps only t1 rows for which no dss_slodp row, joined
                    // down to KD.Pracownicy, has id_parent equal to that manager id. Int32.Parse
                    // throws a FormatException when the last role entry is not numeric.
                    string managerSql = " and ps.id in " +
                        "(select t1.id_erp_employee from" +
                        "(select ps.id as id_erp_employee ,m.erp_id_manager as manager_id  from KADRY.dbo.dss_slodp dd" +
                        " left join Kadry.dbo.dss_struktd vdd on vdd.id = dd.id_parent" +
                        " LEFT JOIN kadry.dbo.def_stanowisk d1 on d1.id = dd.stanowisko" +
                        " join kadry.dbo.prc_pracow p1 on p1.stanowisko_id = d1.id" +
                        " LEFT JOIN kadry.dbo.prc_dane pd on pd.id = p1.prc_dane_id" +
                        " JOIN KD.Pracownicy ps on ps.id = pd.kdstruct" +
                        " left join" +
                        " (" +
                        " select ps.id as erp_id_manager, dd.id_parent as group_id, dd.data_od as date_od, dd.data_do as date_do " +
                        " from KADRY.dbo.dss_slodp dd" +
                        " join kadry.dbo.def_stanowisk d1 on d1.id = dd.stanowisko" +
                        " join kadry.dbo.prc_pracow p1 on p1.stanowisko_id = d1.id" +
                        " JOIN kadry.dbo.prc_dane pd on pd.id = p1.prc_dane_id" +
                        " JOIN KD.Pracownicy ps on ps.id = pd.kdstruct" +
                        " )m on m.group_id = vdd.id and dd.przelozony = 2 and cast(getdate() as date) >= m.date_od and (cast(getdate() as date) <= m.date_do or m.date_do is null)" +
                        " left join" +
                        " (" +
                        " select ps.id as erp_id_deputy, dd.id_parent as group_id, dd.data_od as date_od, dd.data_do as date_do" +
                        " from KADRY.dbo.dss_slodp dd" +
                        " join kadry.dbo.def_stanowisk d1 on d1.id = dd.stanowisko" +
                        " join kadry.dbo.prc_pracow p1 on p1.stanowisko_id = d1.id" +
                        " JOIN kadry.dbo.prc_dane pd on pd.id = p1.prc_dane_id" +
                        " JOIN KD.Pracownicy ps on ps.id = pd.kdstruct" +
                        " )d on d.group_id = vdd.id and vdd.id_przell is not null and cast(getdate() as date) >= d.date_od and (cast(getdate() as date) <= d.date_do or d.date_do is null)) as t1 " +
                        "left join" +
                        "(select ps.id as managerId ,d.id_parent from KADRY.dbo.dss_slodp d" +
                        " left join kadry.dbo.def_stanowisk d1 on d1.id = d.stanowisko" +
                        " left join kadry.dbo.prc_pracow p1 on p1.stanowisko_id = d1.id" +
                        " LEFT JOIN kadry.dbo.prc_dane pd on pd.id = p1.prc_dane_id" +
                        " LEFT JOIN KD.Pracownicy ps on ps.id = pd.kdstruct )t2 " +
                        "ON t1.manager_id = t2.id_parent " +
                        "where t2.managerId is null and t1.manager_id = @managerId)";

                    // Length <= 0 is true only for an empty string. With no template, the manager
                    // filter is the only restriction.
                    if (synchronizationTemplates.Length <= 0)
                    {
                        getOrganizationalStructureEmployeesSql = getOrganizationalStructureEmployeesSql.Insert(getOrganizationalStructureEmployeesSql.Length, managerSql + " order by ps.nazwisko, ps.imie, vdd.nazwa");
                    }
                    else
                    {
                        // With a template, a further IN list keeps persons assigned to that
                        // template's filter through an operator whose and whose filter's date
                        // windows cover today, and whose pr row has status_prac = 'T' and a null
                        // weryfikacja. GROUP BY p.id collapses duplicates. The one @templateName
                        // parameter is used in three places.
                        getOrganizationalStructureEmployeesSql = getOrganizationalStructureEmployeesSql.Insert(getOrganizationalStructureEmployeesSql.Length, managerSql + " and ps.id in ( " +
                            @"SELECT p.id
                              FROM [KADRY].dbo.def_operator d" +
                          " LEFT JOIN kadry.dbo.dss_tree_filtr_dane f on d.id = f.pracownik AND f.symbol_filtr = @templateName" +
                          " LEFT JOIN kadry.dbo.dss_tree_filtr df ON df.uprawnienia = d.identyfikator " +
                          "AND df.symbol_filtr = f.symbol_filtr" +
                          " left JOIN Kadry.dbo.prc_pracow pr on pr.pracownik = f.pracownik" +
                          " left JOIN Kadry.dbo.prc_dane pd on pd.id = pr.prc_dane_id" +
                          " left JOIN Kd.Pracownicy p on p.kdstruct = pd.kdstruct" +
                          " where df.symbol_filtr IN (@templateName) and cast(getdate() as date) >= d.data_od " +
                          "AND  (cast(getdate() as date) <= d.data_do OR d.data_do IS NULL) AND f.symbol_filtr in (@templateName) " +
                          "and cast(getdate() as date) >= f.data_od AND  (cast(getdate() as date) <= f.data_do OR f.data_do IS NULL) and pr.weryfikacja is NULL AND pr.status_prac = 'T' AND pr.status_prac is not null " +
                          "GROUP BY p.id )" +
                          " order by ps.nazwisko, ps.imie, vdd.nazwa");
                    }
                }
                else //Employee employee can see only himself
                {
                    // The parsed value is an int, so only digits and a sign reach the SQL text.
                    // For example, roles ["Employee", "7"] appends " and ps.id=7 order by ...". An
                    // empty roles list makes Last throw an InvalidOperationException.
                    int employeeId = Int32.Parse(roles.Last());
                    getOrganizationalStructureEmployeesSql = getOrganizationalStructureEmployeesSql.Insert(getOrganizationalStructureEmployeesSql.Length, " and ps.id=" + employeeId + " order by ps.nazwisko, ps.imie, vdd.nazwa");
                }

                SqlCommand command = new SqlCommand(getOrganizationalStructureEmployeesSql, sqlCon);
                command.CommandTimeout = 120;
                // The template parameter is added only when there is text to bind. Only the
                // Manager-with-template tail references it, and that tail is built only for a
                // non-empty template.
                if (!string.IsNullOrEmpty(synchronizationTemplates))
                {
                    command.Parameters.AddWithValue("templateName", synchronizationTemplates);
                }
                command.Parameters.AddWithValue("managerId", managerId);
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Ordinals follow the SELECT above. vdd.id (9) has no ISNULL, but the
                        // WHERE clause excludes null ids. Manager (11) and deputy (12) default to
                        // 0, and 0 means none.
                        toImport.Add(new ImportModel(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4), reader.GetString(5), reader.GetString(6),
                            reader.GetDateTime(7), reader.GetDateTime(8), reader.GetInt32(9), reader.GetString(10), reader.GetInt32(11), reader.GetInt32(12)));
                    }
                }
            }

            // The groups are built before the constructor call and from the same list, so the
            // users and the groups in ExportUsersModel always describe the same rows.
            return new ExportUsersModel(GetGroupsByCompositeId(toImport), toImport);
        }

        /// <summary>
        /// Reads the KD employee-group view and keeps rows with status 'T' or weryfikacja 0. The
        /// supervisor and substitute joins match only entries valid today, and a missing one
        /// becomes 0. The role tail is appended in the same way as in the structure query.
        /// </summary>
        async private Task<ExportUsersModel> GetEmployees(string kipConnectionString, List<string> roles, string synchronizationTemplates)
        {
            List<ImportModel> toImport = new List<ImportModel>();

            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                // The base text ends inside a WHERE clause, so each appended tail starts with "
                // and" or " order by".
                string getEmployeesSql = "SELECT e.id, CONCAT(e.[imie], ' ', e.[nazwisko]) AS name, e.[imie] AS firstName, e.[nazwisko] AS lastName,"
                    + " e.id_erp_grupy, ISNULL(e.nazwa, '') as erpGroupName, CAST(e.data_od AS DATE) AS startDate, CAST(e.data_do AS DATE) AS endDate,"
                    + " e.guid, ISNULL(m.id, 0) as id_erp_manager, ISNULL(d.id, 0) as id_erp_deputy FROM [KD].EMPLOYEES_GROUP_AM e"
                    + " left JOIN KD.SUPERVISORS_AM m on e.id_erp_grupy = m.grupa AND CAST(m.data_od AS DATE) <= CAST(getdate() AS DATE)"
                    + " AND (m.data_do IS NULL OR m.data_do >= CAST(getdate() AS DATE))"
                    + " left JOIN KD.SUBSTITUTES_AM d on e.id_erp_grupy = d.grupa AND CAST(d.data_od AS DATE) <= CAST(getdate() AS DATE)"
                    + " AND (d.data_do IS NULL OR d.data_do >= CAST(getdate() AS DATE)) WHERE (e.status = 'T' OR e.weryfikacja = 0) ";

                // Like the structure query, managerId stays 0 outside the Manager branch and is
                // still bound as a parameter.
                int managerId = 0;
                if (roles.Contains("HRManager"))//HRManager ma dostęp do wszystkich kategorii podległości
                {
                    getEmployeesSql = getEmployeesSql.Insert(getEmployeesSql.Length, " order by e.nazwisko, e.imie, e.nazwa");
                }

                else if (roles.Contains("Manager"))
                {
                    // Like Employee, the Manager passes his own employee id as the last role entry.
                    managerId = Int32.Parse(roles.Last());
                    // An employee is included when his group's current supervisor or current
                    // substitute has the id @managerId. A deputy therefore sees the same people as
                    // the manager. For example, managerId 42 matches groups where s.id = 42 or
                    // d.id = 42.
                    string managerSql = " and e.id in "
                    + "(select m.id from [KD].EMPLOYEES_GROUP_AM m "
                    + "left join [KD].SUBSTITUTES_AM d on CAST(getdate() as date) >= d.data_od and (CAST(getdate() as date) <= d.data_do or d.data_do is null) and m.id_erp_grupy = d.grupa "
                    + "LEFT JOIN [KD].SUPERVISORS_AM s on CAST(getdate() as date) >= s.data_od and (CAST(getdate() as date) <= s.data_do or s.data_do is null) and m.id_erp_grupy = s.grupa"
                    + " where s.id = @managerId or d.id = @managerId)";
                    // An empty template string skips the template filter. A null one throws here.
                    if (synchronizationTemplates.Length <= 0)
                    {
                        getEmployeesSql = getEmployeesSql.Insert(getEmployeesSql.Length, managerSql + " order by e.nazwisko, e.imie, e.nazwa");
                    }
                    else
                    {
                        // This is the same template filter as in the structure query. It restricts
                        // e.id to persons in the template's currently valid filter whose
                        // status_prac is 'T'.
                        getEmployeesSql = getEmployeesSql.Insert(getEmployeesSql.Length, managerSql + " and e.id in ( " +
                            @"SELECT p.id
                              FROM [KADRY].dbo.def_operator d" +
                          " LEFT JOIN kadry.dbo.dss_tree_filtr_dane f on d.id = f.pracownik AND f.symbol_filtr = @templateName" +
                          " LEFT JOIN kadry.dbo.dss_tree_filtr df ON df.uprawnienia = d.identyfikator " +
                          "AND df.symbol_filtr = f.symbol_filtr" +
                          " left JOIN Kadry.dbo.prc_pracow pr on pr.pracownik = f.pracownik" +
                          " left JOIN Kadry.dbo.prc_dane pd on pd.id = pr.prc_dane_id" +
                          " left JOIN Kd.Pracownicy p on p.kdstruct = pd.kdstruct" +
                          " where df.symbol_filtr IN (@templateName) and cast(getdate() as date) >= d.data_od " +
                          "AND  (cast(getdate() as date) <= d.data_do OR d.data_do IS NULL) AND f.symbol_filtr in (@templateName) " +
                          "and cast(getdate() as date) >= f.data_od AND  (cast(getdate() as date) <= f.data_do OR f.data_do IS NULL) and pr.weryfikacja is NULL AND pr.status_prac = 'T' AND pr.status_prac is not null " +
                          "GROUP BY p.id )" +
                          " order by e.nazwisko, e.imie, e.nazwa");
                    }
                }
                else //Employee employee can see only himself
                {
                    int employeeId = Int32.Parse(roles.Last());
                    // The parsed integer is concatenated into the text. A non-numeric last role
                    // throws a FormatException before any query runs.
                    getEmployeesSql = getEmployeesSql.Insert(getEmployeesSql.Length, " and e.id=" + employeeId + " order by e.nazwisko, e.imie, e.nazwa");
                }

                SqlCommand command = new SqlCommand(getEmployeesSql, sqlCon);
                command.CommandTimeout = 120;
                // Bound only when non-empty, matching the only tail that references @templateName.
                if (!string.IsNullOrEmpty(synchronizationTemplates))
                {
                    command.Parameters.AddWithValue("templateName", synchronizationTemplates);
                }
                command.Parameters.AddWithValue("managerId", managerId);
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Reader ordinals follow this query's SELECT, which differs from the
                        // structure query; the arguments keep the ImportModel order of the
                        // structure call. Empty strings fill the slots this source has no column for.
                        toImport.Add(new ImportModel(reader.GetInt32(0), reader.GetString(2), reader.GetString(3), "", "", "", reader.GetString(8),
                        reader.GetDateTime(6), reader.GetDateTime(7), reader.GetInt32(4), reader.GetString(5), reader.GetInt32(9), reader.GetInt32(10)));
                    }
                }
            }
            // This source has no composite group ids, so the plain GetGroups is used.
            return new ExportUsersModel(GetGroups(toImport), toImport);
        }


        /// <summary>
        /// Works in two passes over distinct (group id, name) pairs with a positive id. The first
        /// pass creates one group per pair, with every row of that id as an employee member. The
        /// second pass adds the group's managers who are not members yet, as entries flagged
        /// isManager and not isEmployee. The anonymous type compares all its properties by value,
        /// so one id that appears with two names produces two groups with the same foreignId, and
        /// each holds every row of that id.
        /// </summary>
        List<GroupModel> GetGroups(List<ImportModel> users)
        {
            List<GroupModel> toImport = new List<GroupModel>();
            List<UserToGroupModel> usersInGroup = new List<UserToGroupModel>();

            // Rows with group id 0 or less appear in no group, but their manager and deputy ids
            // still count in the isManager checks.
            foreach (var item in users.Where(g => g.idERPGroup > 0).Select(u => new { idERPGroup = u.idERPGroup, groupName = u.groupName }).Distinct())
            {
                List<ImportModel> employeesInGroup = users.Where(u => u.idERPGroup == item.idERPGroup).ToList();
                GroupModel group = new GroupModel();
                group.importName = item.groupName;
                group.foreignId = item.idERPGroup;
                foreach (ImportModel user in employeesInGroup)
                {
                    // The search runs over all rows, not just this group, so a person who manages
                    // anyone anywhere is flagged as a manager in every group he belongs to. Each
                    // check is a linear scan, which makes the pass quadratic in the number of
                    // rows.
                    Boolean isManager = users.Any(u => u.idERPManager == user.idERPEmployee);
                    Boolean isDeputy = users.Any(u => u.idERPDeputyManager == user.idERPEmployee);


                    usersInGroup.Add(new UserToGroupModel()
                    {
                        deputyForeignId = user.idERPDeputyManager,
                        foreignId = user.idERPEmployee,
                        isManager = isManager || isDeputy,
                        isEmployee = true,
                        managerForeignId = user.idERPManager
                    });
                }
                // The buffer is copied before Clear below. Without the copy, the group would hold
                // the very list that is then emptied.
                group.users = new List<UserToGroupModel>(usersInGroup);
                toImport.Add(group);
                usersInGroup.Clear();
            }

            // Second pass. FirstOrDefault returns the first group with this foreignId, so when one
            // id produced several groups, the manager entries go to the first of them.
            foreach (var item in users.Where(g => g.idERPGroup > 0).Select(u => new { idERPGroup = u.idERPGroup, groupName = u.groupName }).Distinct())
            {
                // These are the distinct manager ids among the group's rows. The list includes 0
                // when some row had no manager.
                var managersInGroup = users.Where(u => u.idERPGroup == item.idERPGroup).Select(u => new { idERPManager = u.idERPManager }).Distinct().ToList();
                GroupModel group = toImport.Where(g => g.foreignId == item.idERPGroup).FirstOrDefault();
                Boolean isNewGroup = false;
                if (group == null)
                {
                    isNewGroup = true;
                    group = new GroupModel();
                    group.importName = item.groupName;
                    group.foreignId = item.idERPGroup;
                }
                foreach (var manager in managersInGroup)
                {
                    // Takes the first row anywhere in the input that has this manager. When rows
                    // disagree on the deputy, input order decides which deputy is used.
                    var deputy = users.Where(u => u.idERPManager == manager.idERPManager).Select(u => new { idERPDeputyManager = u.idERPDeputyManager, idERPManager = u.idERPManager }).FirstOrDefault();

                    // A manager who is already a member from pass one is not added again. Example:
                    // group 5 has rows A (id 1, manager 3, deputy 8) and B (id 2, manager 3).
                    // Person 3 is not a member, so an entry is added with foreignId 3,
                    // deputyForeignId 8, managerForeignId 3, isManager true and isEmployee false.
                    if (deputy != null && !group.users.Any(u => u.foreignId == manager.idERPManager))
                    {
                        group.users.Add(new UserToGroupModel()
                        {
                            deputyForeignId = deputy.idERPDeputyManager,
                            foreignId = manager.idERPManager,
                            isManager = true,
                            isEmployee = false,
                            managerForeignId = deputy.idERPManager
                        });
                    }
                }
                if (isNewGroup)
                {
                    toImport.Add(group);
                }

            }

            return toImport;
        }

        /// <summary>
        /// Follows the same two passes as GetGroups. The distinct key also includes the composite
        /// id and the parent composite id, and both are copied onto the group. Membership is still
        /// chosen by idERPGroup alone, so rows sharing an id but differing in those fields produce
        /// several groups with identical members.
        /// </summary>
        List<GroupModel> GetGroupsByCompositeId(List<ImportModel> users)
        {
            List<GroupModel> toImport = new List<GroupModel>();
            List<UserToGroupModel> usersInGroup = new List<UserToGroupModel>();

            foreach (var item in users.Where(g => g.idERPGroup > 0).Select(u => new { idERPGroup = u.idERPGroup, compositIdERPGroup = u.compositIdERPGroup, parentCompositeERPGroup = u.parentCompositeERPGroup, groupName = u.groupName }).Distinct())
            {
                List<ImportModel> employeesInGroup = users.Where(u => u.idERPGroup == item.idERPGroup).ToList();
                GroupModel group = new GroupModel();
                group.importName = item.groupName;
                group.foreignId = item.idERPGroup;
                group.foreignIdComposite = item.compositIdERPGroup;
                group.parentForeignIdComposite = item.parentCompositeERPGroup;
                foreach (ImportModel user in employeesInGroup)
                {
                    Boolean isManager = users.Any(u => u.idERPManager == user.idERPEmployee);
                    Boolean isDeputy = users.Any(u => u.idERPDeputyManager == user.idERPEmployee);


                    usersInGroup.Add(new UserToGroupModel()
                    {
                        deputyForeignId = user.idERPDeputyManager,
                        foreignId = user.idERPEmployee,
                        isManager = isManager || isDeputy,
                        isEmployee = true,
                        managerForeignId = user.idERPManager
                    });
                }
                // Copied for the same reason as in GetGroups: the shared buffer is cleared right
                // after this.
                group.users = new List<UserToGroupModel>(usersInGroup);
                toImport.Add(group);
                usersInGroup.Clear();
            }

            foreach (var item in users.Where(g => g.idERPGroup > 0).Select(u => new { idERPGroup = u.idERPGroup, compositIdERPGroup = u.compositIdERPGroup, parentCompositeERPGroup = u.parentCompositeERPGroup, groupName = u.groupName }).Distinct())
            {
                var managersInGroup = users.Where(u => u.idERPGroup == item.idERPGroup).Select(u => new { idERPManager = u.idERPManager }).Distinct().ToList();
                // Looks the group up by plain foreignId only. When several groups share that id,
                // the first one receives the manager entries.
                GroupModel group = toImport.Where(g => g.foreignId == item.idERPGroup).FirstOrDefault();
                Boolean isNewGroup = false;
                if (group == null)
                {
                    isNewGroup = true;
                    group = new GroupModel();
                    group.importName = item.groupName;
                    group.foreignId = item.idERPGroup;
                    group.foreignIdComposite = item.compositIdERPGroup;
                }
                foreach (var manager in managersInGroup)
                {
                    var deputy = users.Where(u => u.idERPManager == manager.idERPManager).Select(u => new { idERPDeputyManager = u.idERPDeputyManager, idERPManager = u.idERPManager }).FirstOrDefault();

                    // Skips managers who are already members. The worked example in GetGroups
                    // applies here unchanged.
                    if (deputy != null && !group.users.Any(u => u.foreignId == manager.idERPManager))
                    {
                        group.users.Add(new UserToGroupModel()
                        {
                            deputyForeignId = deputy.idERPDeputyManager,
                            foreignId = manager.idERPManager,
                            isManager = true,
                            isEmployee = false,
                            managerForeignId = deputy.idERPManager
                        });
                    }
                }
                if (isNewGroup)
                {
                    toImport.Add(group);
                }

            }

            return toImport;
        }

        /// <summary>
        /// Reads every row of KD.SKLADNIKI. Missing text columns become empty strings and a missing
        /// dictionary id becomes 0, so the typed getters never see DBNull.
        /// </summary>
        public async Task<List<HRComponentModel>> GetHRComponents(string kipConnectionString)
        {
            List<HRComponentModel> allComponents = new List<HRComponentModel>();
            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                string sql = "SELECT id, ISNULL(nazwa,'') as nazwa, ISNULL(opis,'') as opis, ISNULL(id_slownik,0) as id_slownik, ISNULL(nazwa_do_druku,'') as nazwa_do_druku " +
                    " FROM KD.SKLADNIKI";
                SqlCommand command = new SqlCommand(sql, sqlCon);
                command.CommandTimeout = 120;
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        allComponents.Add(new HRComponentModel()
                        {
                            Id = reader.GetInt32(0),
                            Name = reader.GetString(1),
                            Description = reader.GetString(2),
                            DictionaryId = reader.GetInt32(3),
                            PrintDescription = reader.GetString(4)
                        });
                    }
                }
            }
            return allComponents;
        }
        /// <summary>
        /// Sprawdza czy istnieje w kd składnik o podanej nazwie.
        /// </summary>
        /// <param name="componentName">Nazwa składnika w tabeli KD.SKLADNIKI/vkd_skladniki w KIP'ie</param>
        /// <returns>bool</returns>
        public bool IsComponentExist(string componentName, string kipConnectionString)
        {
            bool result = false;

            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                // COUNT(*) always returns exactly one row. Convert.ToBoolean on an int is true for
                // any non-zero value, so a count of 2 gives true and a count of 0 gives false.
                string sql = "SELECT COUNT(*) as exist FROM [KD].[SKLADNIKI] where nazwa = @componentName";
                SqlCommand command = new SqlCommand(sql, sqlCon);
                command.CommandTimeout = 120;
                // A null name is replaced with an empty string so the parameter always carries a
                // value. The query then matches only rows whose nazwa is empty.
                command.Parameters.AddWithValue("componentName", componentName ?? string.Empty);
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        return Convert.ToBoolean(reader.GetInt32(0));
                    }

                }
            }
            return result;

        }

        /// <summary>
        /// Works in two stages on one open connection. The definitions are read first, and then one
        /// conflict query runs per definition. Each reader is disposed before the next command
        /// executes, because a connection without MARS allows only one open reader at a time.
        /// </summary>
        public async Task<List<HREventDefinition>> GetHREvents(string kipConnectionString)
        {
            List<HREventDefinition> events = new List<HREventDefinition>();
            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                string sql = "SELECT id, nazwa, ISNULL(opis,'') as opis, ISNULL(skrot, 0) as opis FROM KD.DEF_ZDARZEN";
                SqlCommand command = new SqlCommand(sql, sqlCon);
                command.CommandTimeout = 120;
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        events.Add(new HREventDefinition()
                        {
                            Id = reader.GetInt32(0),
                            Name = reader.GetString(1),
                            Description = reader.GetString(2),
                            Shortcut = reader.GetString(3)
                        });
                    }
                }

                // Conflict pairs may be stored in either order, and the CASE expressions return
                // the other side of the pair. For item 4: row (4,9) gives (9,0) and row (9,4)
                // gives (0,9), so both add 9. Row (4,4) gives (4,4), which adds 4 twice. A
                // conflicting id of 0 cannot be told apart from no match and is skipped. The ids
                // are formatted ints, so only digits reach the SQL text.
                foreach (HREventDefinition item in events)
                {
                    sql = string.Format(@"SELECT 
	                    ISNULL(case when event1 = {0} Then event2 end,0) as event1,
	                    ISNULL(case when event2 = {1} Then event1 end,0) as event2
	                    FROM KD.KONFLIKTY where event1 = {2} or event2 = {3}", item.Id, item.Id, item.Id, item.Id);
                    command = new SqlCommand(sql, sqlCon);
                    command.CommandTimeout = 120;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int event1 = reader.GetInt32(0);
                            int event2 = reader.GetInt32(1);
                            if (event1 != 0)
                            {
                                item.Conflicts.Add(event1);
                            }
                            if (event2 != 0)
                            {
                                item.Conflicts.Add(event2);
                            }
                        }
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Reads event instances starting on or after startDate. When a previous synchronization
        /// time is given, only rows created after it are read. Rows are then kept only for the
        /// employee ids returned for the template, and that filtering happens in memory, not in
        /// SQL.
        /// </summary>
        public async Task<List<HREventInstance>> GetHREventsInstances(string kipConnectionString, DateTime startDate, DateTime? lastSynchronizationTime, string synchronizationTemplates)
        {
            List<HREventInstance> events = new List<HREventInstance>();
            string where = "";
            List<int> employees;
            // A null or DateTime.MinValue value counts as no previous synchronization, which means
            // a full read from startDate.
            if (lastSynchronizationTime != null && lastSynchronizationTime != DateTime.MinValue && lastSynchronizationTime.HasValue)
            {
                 where = " AND [czas_utw] > @lastSynchronizationTime";
            }
           
            employees = CommonRepository.GetUsersAccordingToTemplates(kipConnectionString, synchronizationTemplates);
            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                string sql = @"SELECT [id],[zdarzenie],[kalendarz],[data_poc],[data_kon],[Guid],[czas_poc],[czas_kon]
                    FROM [KD].[INST_ZDARZEN] WHERE ukryte IS NULL AND [data_poc] >= @StartDate "+ where;
                SqlCommand command = new SqlCommand(sql, sqlCon);
                command.CommandTimeout = 120;
                command.Parameters.AddWithValue("StartDate", startDate);
                if (lastSynchronizationTime !=null && lastSynchronizationTime != DateTime.MinValue && lastSynchronizationTime.HasValue)
                {
                    command.Parameters.AddWithValue("lastSynchronizationTime", lastSynchronizationTime);
                }
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // List.Contains scans the whole list for each row. Ordinal 2 (kalendarz)
                        // is the employee id compared against the list.
                        if (employees.Contains(reader.GetInt32(2)))
                        {
                            bool nextDay = false;
                            // The start and end times are stored as small integers. An end time
                            // smaller than the start time means the event runs past midnight. In
                            // that case the finish date is moved one day later and the flag is
                            // passed on to GetTimeFromInteger.
                            if (reader.GetInt16(7) < reader.GetInt16(6))
                            {
                                nextDay = true;
                            }
                            events.Add(new HREventInstance()
                            {
                                EmployeeId = reader.GetInt32(2),
                                EventDefinitionId = reader.GetInt32(1),
                                EventGuid = reader.GetGuid(5),
                                StartDate = reader.GetDateTime(3) + CommonRepository.GetTimeFromInteger(reader.GetInt16(6), false),
                                FinishDate = nextDay ? reader.GetDateTime(4).AddDays(1) + CommonRepository.GetTimeFromInteger(reader.GetInt16(7), nextDay) : reader.GetDateTime(4) + CommonRepository.GetTimeFromInteger(reader.GetInt16(7), nextDay)
                            });
                        }

                    }
                }
            }
            return events;
        }


        /// <summary>
        /// Reads one employee's instances that overlap the period, in three cases: the event starts
        /// inside the period, ends inside it, or starts before it and ends on or after its start.
        /// With a period from the 10th to the 20th, an event from the 12th to the 25th matches the
        /// first case, and events from the 5th to the 12th or the 5th to the 25th match the third.
        /// </summary>
        public async Task<List<HREventInstance>> GetHREventsInstancesInPeriod(string kipConnectionString, DateTime startDate, DateTime finishDate, int employeeId)
        {
            List<HREventInstance> events = new List<HREventInstance>();

            using (SqlConnection sqlCon = new SqlConnection(kipConnectionString))
            {
                string sql = @"SELECT [id],[zdarzenie],[kalendarz],[data_poc],[data_kon],[Guid],[czas_poc],[czas_kon]
                    FROM [KD].[INST_ZDARZEN] WHERE kalendarz = @EmployeeId AND ukryte IS NULL AND ([data_poc] >= @StartDate AND [data_poc] <= @FinishDate
                    OR [data_kon] >= @StartDate AND [data_kon] <= @FinishDate OR [data_poc] < @StartDate AND [data_kon] >= @StartDate)";
                SqlCommand command = new SqlCommand(sql, sqlCon);
                command.CommandTimeout = 120;
                command.Parameters.AddWithValue("StartDate", startDate);
                command.Parameters.AddWithValue("FinishDate", finishDate);
                command.Parameters.AddWithValue("EmployeeId", employeeId);
                sqlCon.Open();
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        bool nextDay = false;
                        // The midnight test is the same as in GetHREventsInstances. Here the
                        // finish date is data_kon unchanged, and only GetTimeFromInteger receives
                        // the nextDay flag.
                        if (reader.GetInt16(7) < reader.GetInt16(6))
                        {
                            nextDay = true;
                        }
                        events.Add(new HREventInstance()
                        {
                            EmployeeId = reader.GetInt32(2),
                            EventDefinitionId = reader.GetInt32(1),
                            EventGuid = reader.GetGuid(5),
                            StartDate = reader.GetDateTime(3) + CommonRepository.GetTimeFromInteger(reader.GetInt16(6), false),
                            FinishDate = reader.GetDateTime(4) + CommonRepository.GetTimeFromInteger(reader.GetInt16(7), nextDay)
                        });
                    }
                }
            }
            return events;
        }

        /// <summary>
        /// Returns one entry per day from startDate through endDate, querying the schedule for each
        /// day separately. A startDate later than endDate gives an empty list. Stepping by 24 hours
        /// keeps startDate's time of day, so starting on the 1st at 08:00 with endDate the 3rd at
        /// 00:00 covers only the 1st and the 2nd.
        /// </summary>
        public async Task<List<WorkTimeForEmployee>> GetWorkTimeForEmployee(int employeeId, DateTime startDate, DateTime endDate, string kipConnectionString)
        {
            DateTime date = startDate;
            TimeSpan timeSpan = new TimeSpan(1, 0, 0, 0);
            List<WorkTimeForEmployee> workingDays = new List<WorkTimeForEmployee>();
            while (date <= endDate)
            {
                DateTime? startTime = null,
                    finishTime = null;
                // GetWorkTimeInHours leaves both out values null on a day with no schedule,
                // which is then not a working day.
                GetWorkTimeInHours(employeeId, date, kipConnectionString, out startTime, out finishTime);
                workingDays.Add(new WorkTimeForEmployee()
                {
                    StartDate = startTime,
                    FinishDate = finishTime,
                    Day = date,
                    EmployeeId = employeeId,
                    IsWorkingDay = startTime?.Hour > 0 && finishTime?.Hour > 0
                });
                date += timeSpan;
            }
            return workingDays;
        }
    }
}
