/*
 * Holds the users and groups sent to the employee portal and the flat employee–group rows they are
 * built from. The list-based ExportUsersModel constructor turns ImportModel rows into UserModel
 * entries, one per employee, while the groups pass through unchanged. GroupModel carries its
 * members as UserToGroupModel entries, and OrganizationalStructureModel describes one unit of an
 * organizational tree through its parent id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ePracownik_out.Models
{
    /// <summary>
    /// Pracownicy i grupy przekazywane do ePracownika.
    /// </summary>
    public class ExportUsersModel
    {
        /// <summary>
        /// Both lists are initialized, so an object from the parameterless constructor starts with
        /// empty lists instead of null.
        /// </summary>
        public List<UserModel> Users { get; set; } = new List<UserModel>();
        public List<GroupModel> Groups { get; set; } = new List<GroupModel>();

        public ExportUsersModel()
        {
        }

        /// <summary>
        /// Każdy wiersz ImportModel staje się jednym użytkownikiem; powtórzenia tego samego
        /// pracownika (kilka grup) dają jednego użytkownika.
        /// </summary>
        public ExportUsersModel(List<GroupModel> groups, List<ImportModel> users)
        {
            // The given list instance is stored as it is, without a copy.
            Groups = groups;
            // The first row of each idERPEmployee wins and its user fields are used; later rows of
            // the same employee are ignored, e.g. rows (7, A), (7, B), (9, A) give users 7 and 9
            // in order of first appearance.
            Users = users.GroupBy(u => u.idERPEmployee).Select(g => g.First()).Select(u => new UserModel()
            {
                foreignId = u.idERPEmployee,
                blocked = u.archiveStatus,
                email = u.employeeMail,
                firstName = u.employeeName,
                lastName = u.employeeSurname,
                password = u.employeeFirstPass,
                userName = u.employeeLogin,
                birthDate = u.birthDate,
                roles = u.roles,
                loginAD = u.employeeLoginAD,
                pesel = u.pesel,
                phone = u.phone
            }).ToList();
        }
    }

    public class UserModel
    {
        public int foreignId { get; set; }
        public bool blocked { get; set; }
        public string email { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string password { get; set; }
        public string userName { get; set; }
        public DateTime birthDate { get; set; }
        public List<string> roles { get; set; }
        public string loginAD { get; set; }
        public string pesel { get; set; }
        public string phone { get; set; }
    }

    public class GroupModel
    {
        public string importName { get; set; }
        public int foreignId { get; set; }
        public string foreignIdComposite { get; set; }
        public string parentForeignIdComposite { get; set; }
        public List<UserToGroupModel> users { get; set; } = new List<UserToGroupModel>();
    }

    public class UserToGroupModel
    {
        public int deputyForeignId { get; set; }
        public int foreignId { get; set; }
        public bool isManager { get; set; }
        public bool isEmployee { get; set; }
        public int managerForeignId { get; set; }
    }

    /// <summary>
    /// Jeden wiersz pracownik - grupa odczytany z systemu kadrowego lub z płacowego.
    /// </summary>
    public class ImportModel
    {
        public int idERPEmployee { get; set; }
        public string employeeName { get; set; }
        public string employeeSurname { get; set; }
        public string employeeMail { get; set; }
        public string employeeFirstPass { get; set; }
        public string employeeLogin { get; set; }
        public string employeeLoginAD { get; set; }
        public string pesel { get; set; }
        public string phone { get; set; }
        public string groupName { get; set; }
        public int idERPGroup { get; set; }
        public string compositIdERPGroup { get; set; }
        public string parentCompositeERPGroup { get; set; }
        public int idERPManager { get; set; }
        public int idERPDeputyManager { get; set; }
        public DateTime birthDate { get; set; }
        public bool archiveStatus { get; set; }
        public List<string> roles { get; set; }
        public string employeeType { get; set; }
        public string guid { get; set; }
        public DateTime dateFrom { get; set; }
        public DateTime dateTo { get; set; }

        public ImportModel()
        {
        }

        /// <summary>
        /// Only the listed fields are set; login, AD login, first password, phone, parent group,
        /// birthDate, archiveStatus and roles keep their defaults (null, DateTime.MinValue, false).
        /// </summary>
        public ImportModel(int idERPEmployee, string employeeName, string employeeSurname, string employeeType, string pesel, string employeeMail, string guid,
            DateTime dateFrom, DateTime dateTo, int idERPGroup, string groupName, int idERPManager, int idERPDeputyManager)
        {
            this.idERPEmployee = idERPEmployee;
            this.employeeName = employeeName;
            this.employeeSurname = employeeSurname;
            this.employeeType = employeeType;
            this.pesel = pesel;
            this.employeeMail = employeeMail;
            this.guid = guid;
            this.dateFrom = dateFrom;
            this.dateTo = dateTo;
            this.idERPGroup = idERPGroup;
            this.groupName = groupName;
            // The composite group id defaults to the numeric id as text, e.g. 42 becomes "42".
            this.compositIdERPGroup = idERPGroup.ToString();
            this.idERPManager = idERPManager;
            this.idERPDeputyManager = idERPDeputyManager;
        }
    }

    /// <summary>
    /// Komórka struktury organizacyjnej; id_stnad to identyfikator komórki nadrzędnej.
    /// </summary>
    public class OrganizationalStructureModel
    {
        public int id { get; set; }
        public string nazwa { get; set; }
        /// <summary>
        /// The parent id is kept as text while id is an int, so matching a unit to its parent needs
        /// a conversion.
        /// </summary>
        public string id_stnad { get; set; }
        public string opis { get; set; }

        public OrganizationalStructureModel(int id, string nazwa, string id_stnad, string opis)
        {
            this.id = id;
            this.nazwa = nazwa;
            this.id_stnad = id_stnad;
            this.opis = opis;
        }
    }
}
