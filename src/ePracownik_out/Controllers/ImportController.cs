/*
 * Serves an ASP.NET Web API under the "Import" prefix that reads HR, payroll, absence, work-time
 * and order data from an ERP database, and, on the R2P routes, from a source described by the
 * request body. Most ERP actions follow the same path: check the request key, choose a connection
 * string, run DbHelper.DbUpgradeExecute on it, pass the string to ImportRepository or
 * WorkTimeRepository, and wrap the result in Ok. When SecurityHelper.licenceValidationEnabled is
 * set, the key must equal the Base64 serial from the decrypted license and the connection comes
 * from web.config; otherwise the key goes through IsAuthorized and the connection is built from
 * the request. Actions that open an HRFrameworkScope call CloseFirmLogOffUser on both the success
 * path and the failure path. R2P actions get a (data, status) tuple back and turn it into a
 * response through GetActionResult.
 */
using ePracownik_out.Data;
using ePracownik_out.Logging;
using Newtonsoft.Json;
using System;
using System.Web.Http;
using System.Net;
using ePracownik_out.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace ePracownik_out.Controllers
{
    /// <summary>
    /// Kontroler klasy Import
    /// </summary>
    [AllowAnonymous]
    [RoutePrefix("Import")]
    public class ImportController : ApiController
    {
        /// <summary>
        /// Each controller object creates its own repositories and security helper as field
        /// initializers, and every action on that object shares them.
        /// </summary>
        private ImportRepository _repo = new ImportRepository();
        private WorkTimeRepository _workTimeRepo = new WorkTimeRepository();
        /// <summary>
        /// Its licenceValidationEnabled flag picks which of the two key checks and connection
        /// sources an action uses. Some actions read the flag, while others always use a single
        /// path no matter what the flag says.
        /// </summary>
        private SecurityHelper _securityHelper = new SecurityHelper();

        /// <summary>
        /// Zwraca model jednostki udostępniający przygotowane stałe elementy pracownika słownikowe i oprowadzone (skonfigurowane w panelu synchronizacji), dane pracownika i konfigurację licencji
        /// </summary>
        [HttpPost]
        [Route("EmployeesConfiguration")]
        public async Task<IHttpActionResult> GetEmployeesConfiguration([FromBody] ConnectionParamsModel connectionParams)
        {
            // Authorization, the schema upgrade and the repository call all sit inside this try.
            // An exception from any of them, including a failed license decryption, becomes a 500
            // response instead of a 401.
            try
            {
                LicenseXml decLicXml = new LicenseXml();
                // Each branch below assigns the connection string only after its key check passes,
                // so the string is never left empty on the path that reaches DbHelper.
                string _connString = "";
                // With license validation off, IsAuthorized checks the key, and the ERP connection
                // string is built from the server, catalog and credentials sent in the request
                // body.
                if (!_securityHelper.licenceValidationEnabled)
                {
                    if (!_securityHelper.IsAuthorized(connectionParams.Key))
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetERPConnectionString(connectionParams);
                }
                else
                {
                    // The license is decrypted and deserialized again on every call. The key must
                    // match GetBase64SerialERP exactly, because C# string != compares ordinally
                    // and is case sensitive.
                    decLicXml = _securityHelper.DecryptAndDeserialize();
                    if (connectionParams.Key != decLicXml.GetBase64SerialERP())
                        return Unauthorized();

                    // In license mode the server and catalog fields in the request are not used
                    // for the connection string, which always comes from web.config.
                    _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                }


                DbHelper db = new DbHelper(_connString);
                // The upgrade runs on every request, before the repository queries the database.
                // If it throws, control jumps to the catch and no data is read.
                db.DbUpgradeExecute();


                
                // Roles and SynchronizationTemplates from the body are passed to the repository
                // unchanged. The awaited result goes out as the 200 body.
                var result = await _repo.GetEmployeesConfiguration(
                    _connString, connectionParams.Roles,connectionParams.SynchronizationTemplates
                    );

                return Ok(result);
            }
            catch (Exception ex)
            {
                // Two log entries are written: first a fixed label naming the route, so the entry
                // can be traced to this action, and then the exception itself.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: EmployeesConfiguration");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                // Any failure, including a database or license error, is returned to the caller as
                // a 500 built from the exception.
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę jednostek
        /// </summary>
        [HttpGet]
        [Route("OrganizationalStructure")]
        public async Task<IHttpActionResult> GetOrganizationalStructure(string key)
        {
            try
            {
                // This action does not read licenceValidationEnabled and always uses the license
                // check. Here the key arrives as a query-string parameter, not in a body model.
                LicenseXml decLicXml = _securityHelper.DecryptAndDeserialize();

                if (key != decLicXml.GetBase64SerialERP())
                    return Unauthorized();

                // The connection always comes from web.config, because GET callers send only the
                // key and no server details.
                var _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                
                DbHelper db = new DbHelper(_connString);
                // The schema upgrade runs before the read, as it does in the other ERP actions.
                db.DbUpgradeExecute();

                var result = await _repo.GetOrganizationalStructure(_connString);

                return Ok(result);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: OrganizationalStructure");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę pracowników
        /// </summary>
        [HttpGet]
        [Route("Employees")]
        public async Task<IHttpActionResult> GetEmployees(string key)
        {
            try
            {
                // This follows the same license-only path as OrganizationalStructure: the key
                // comes from the query string, the connection from web.config, and the upgrade
                // runs before the read.
                LicenseXml decLicXml = _securityHelper.DecryptAndDeserialize();

                if (key != decLicXml.GetBase64SerialERP())
                    return Unauthorized();

                var _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();

                DbHelper db = new DbHelper(_connString);
                db.DbUpgradeExecute();

                var result = await _repo.GetEmployees(_connString);

                return Ok(result);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: Employees");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę składników wynagrodzenia
        /// </summary>
        [HttpGet]
        [Route("HRComponents")]
        public async Task<IHttpActionResult> GetHRComponents([FromUri] ConnectionParamsModel connectionParams)
        {
            try
            {
                // This action does not read licenceValidationEnabled and always uses IsAuthorized.
                // The parameters bind from the URI, so server and credentials come from the query
                // string.
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                    return Unauthorized();

                // The connection string is built from the same parameters twice, once for the
                // upgrade and once for the query, so both target the same database.
                DbHelper db = new DbHelper(ConnectionStringHelper.GetERPConnectionString(connectionParams));
                db.DbUpgradeExecute();

                List<HRComponentModel> result = await _repo.GetHRComponents(ConnectionStringHelper.GetERPConnectionString(connectionParams));

                return Ok(result);
            }
            catch (Exception ex)
            {
                // Unlike most actions, this catch writes nothing to CustomLogging before returning
                // 500.
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca składnik z wartościami historycznymi pracownika
        /// </summary>
        [HttpPost]
        [Route("HRComponentsAPI")]
        public IHttpActionResult GetHRComponentsAPI([FromBody] ConnectionParamsModel connectionParams)
        {
            // The scope is declared outside the try so that the catch can still log the user off
            // when GetInstance succeeded but a later step threw.
            HRFrameworkScope framework = null;
            try
            {
                LicenseXml decLicXml = new LicenseXml();
                string _connString = "";
                // The serial code stays empty when license validation is off. Only the license
                // branch fills it from GetSerialERP before it reaches the framework call.
                string _sznomkasupportskod = "";
                if (!_securityHelper.licenceValidationEnabled)
                {
                    if (!_securityHelper.IsAuthorized(connectionParams.Key))
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetERPConnectionString(connectionParams);
                }
                else
                {
                    decLicXml = _securityHelper.DecryptAndDeserialize();
                    if (connectionParams.Key != decLicXml.GetBase64SerialERP())
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                    _sznomkasupportskod = decLicXml.GetSerialERP();
                }

                DbHelper db = new DbHelper(_connString);
                db.DbUpgradeExecute();
                
                // The flag is checked a second time to pick the framework session credentials. It
                // uses the request's server, catalog, user and password, or the Symf values from
                // ConnectionStringHelper, matching the branch that chose the connection string.
                if (!_securityHelper.licenceValidationEnabled)
                {
                    framework = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                }
                else
                {
                    framework = HRFrameworkScope.GetInstance(
                    ConnectionStringHelper.SymfServer(), ConnectionStringHelper.SymfDatabase(), ConnectionStringHelper.SymfUser(), ConnectionStringHelper.SymfPassword()
                        );
                }

                // The framework call takes the connection string, the last synchronization time
                // and the serial code; in non-license mode the serial code is empty.
                var result = framework.GetHRComponents(_connString, connectionParams.LastSynchronizationTime, _sznomkasupportskod);

                // The session is closed before the result is returned. The catch below closes it
                // if anything from GetInstance onward throws.
                framework.CloseFirmLogOffUser();

                return Ok(result);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: HRComponentsAPI");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                // If the exception came from authorization, the upgrade or GetInstance itself,
                // framework is still null, so the null check skips the log-off.
                if (framework != null) framework.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca wartości dla składników wynagrodzeń i UCP
        /// </summary>
        [HttpPost]
        [Route("HRComponentsValuesAPI")]
        public IHttpActionResult GetHRComponentsValuesAPI([FromBody] ConnectionParamsModel connectionParams)
        {
            HRFrameworkScope framework = null;
            try
            {
                LicenseXml decLicXml = new LicenseXml();
                string _connString = "";
                string _sznomkasupportskod = "";
                if (!_securityHelper.licenceValidationEnabled)
                {
                    if (!_securityHelper.IsAuthorized(connectionParams.Key))
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetERPConnectionString(connectionParams);
                }
                else
                {
                    decLicXml = _securityHelper.DecryptAndDeserialize();
                    if (connectionParams.Key != decLicXml.GetBase64SerialERP())
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                    _sznomkasupportskod = decLicXml.GetSerialERP();
                }

                // At DEBUG level the received employee ids, component ids, synchronization time
                // and templates are written to the log before any database work begins.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "Import wartości kadrowych");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "EmployeeIds:");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.EmployeeIds));
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "ComponentIds:");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.ComponentIds));
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "LastSynchronizationTime");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, connectionParams.LastSynchronizationTime.ToString());
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "SynchronizationTemplates");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, connectionParams.SynchronizationTemplates);
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "SynchronizationTemplates");

                DbHelper db = new DbHelper(_connString);
                db.DbUpgradeExecute();


                // All three lists start empty. If one query is skipped, it adds nothing to the
                // merged result and causes no null reference.
                List<HRComponentValues> dataComponent = new List<HRComponentValues>();
                List<HRComponentValues> dataUCP = new List<HRComponentValues>();
                List<HRComponentValues> data = new List<HRComponentValues>();

                // The session credentials come from the same source the connection string came
                // from above: the request in non-license mode, the Symf configuration in license
                // mode.
                if (!_securityHelper.licenceValidationEnabled)
                {
                    framework = HRFrameworkScope.GetInstance(
                    connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp
                    );
                }
                else
                {
                    framework = HRFrameworkScope.GetInstance(
                    ConnectionStringHelper.SymfServer(), ConnectionStringHelper.SymfDatabase(), ConnectionStringHelper.SymfUser(), ConnectionStringHelper.SymfPassword()
                        );
                }
                CustomLogging.LogMessage(CustomLogging.TracingLevel.INFO, "HRComponentsValuesAPI: Rozpoczęcie generowania danych.");

                // ComponentUCPIds must be non-null, because reading Count on null throws and the
                // catch returns 500. An empty list simply skips the UCP query.
                if (connectionParams.ComponentUCPIds.Count > 0)
                {
                    dataUCP = framework.GetUCPValues(connectionParams.ComponentUCPIds, connectionParams.EmployeeIds, connectionParams.LastSynchronizationTime, _connString);
                }

                if (connectionParams.ComponentIds.Count > 0)
                {
                    // SynchronizationTemplates is passed in two argument positions. The
                    // EmployeeIdsFrom and EmployeeIdsTo range goes along with the explicit
                    // EmployeeIds list, and ComponentIds must be non-null as well.
                    dataComponent = framework.GetHRComponentValues(connectionParams.ComponentIds, connectionParams.EmployeeIds, connectionParams.SynchronizationTemplates, connectionParams.LastSynchronizationTime, _connString, connectionParams.SynchronizationTemplates,connectionParams.EmployeeIdsFrom, connectionParams.EmployeeIdsTo);
                }

                CustomLogging.LogMessage(CustomLogging.TracingLevel.INFO, "HRComponentsValuesAPI: Zakończono generowanie danych.");

                // The session is closed as soon as both queries finish and before the lists are
                // merged, so serialization and logging happen without an open framework session.
                framework.CloseFirmLogOffUser();

                // Component values come first in the response, then UCP values. For example, 3
                // component rows and 2 UCP rows give 5 items, and 5 is the count logged on the
                // next line.
                data.AddRange(dataComponent);
                data.AddRange(dataUCP);

                CustomLogging.LogMessage(CustomLogging.TracingLevel.INFO, "HRComponentsValuesAPI: Dane przygotowane do wysyłki. Ilość: " + data.Count);
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, "--- Wygenerowane dane: ---");
                // Only the component rows are serialized into this DEBUG entry. The UCP rows
                // appear in the logged count but not in the dump.
                CustomLogging.LogMessage(CustomLogging.TracingLevel.DEBUG, JsonConvert.SerializeObject(dataComponent));

                return Ok(data);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: HRComponentsValuesAPI (2)");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                if (framework != null) framework.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca składniki UCP z wartościami historycznymi pracownika
        /// </summary>
        [HttpPost]
        [Route("HRUcpValuesAPI")]
        public IHttpActionResult GetUCPValues([FromBody] ConnectionParamsModel connectionParams)
        {
            HRFrameworkScope framework = null;
            try
            {
                // This action does not read licenceValidationEnabled. It always uses IsAuthorized
                // and builds both the connection string and the framework session from the request
                // body.
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                    return Unauthorized();

                DbHelper db = new DbHelper(ConnectionStringHelper.GetERPConnectionString(connectionParams));
                db.DbUpgradeExecute();

                framework = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                // Here the UCP ids to read come from ComponentIds, not from ComponentUCPIds as in
                // HRComponentsValuesAPI.
                var result = framework.GetUCPValues(connectionParams.ComponentIds, connectionParams.EmployeeIds, connectionParams.LastSynchronizationTime, ConnectionStringHelper.GetERPConnectionString(connectionParams));
                framework.CloseFirmLogOffUser();

                return Ok(result);
            }
            catch (Exception ex)
            {
                // As in the other framework actions, framework is null when the failure happened
                // before GetInstance, so log-off runs only for a session that was opened.
                if (framework != null) framework.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę zdarzeń typów absencji
        /// </summary>
        [HttpPost]
        [Route("HREventsDefinitions")]
        public async Task<IHttpActionResult> GetHREventsDefinitions([FromBody] HRDefinitionDataModel connectionParams)
        {
            try
            {
                LicenseXml decLicXml = new LicenseXml();
                string _connString = "";
                string _sznomkasupportskod = "";
                // The key check and connection choice follow the same two-mode pattern as
                // EmployeesConfiguration, but the body is an HRDefinitionDataModel.
                if (!_securityHelper.licenceValidationEnabled)
                {
                    if (!_securityHelper.IsAuthorized(connectionParams.Key))
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetERPConnectionString(connectionParams);
                }
                else
                {
                    decLicXml = _securityHelper.DecryptAndDeserialize();
                    if (connectionParams.Key != decLicXml.GetBase64SerialERP())
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                    _sznomkasupportskod = decLicXml.GetSerialERP();
                }

                DbHelper db = new DbHelper(_connString);
                db.DbUpgradeExecute();

                // The absence event definitions are read using only the connection string; no date
                // or template filter is applied.
                List<HREventDefinition> result = await _repo.GetHREvents(_connString);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę zdarzeń absencji
        /// </summary>
        [HttpPost]
        [Route("HREventsInstances")]
        public async Task<IHttpActionResult> GetHREventsInstances([FromBody] HREventInstanceModel connectionParams)
        {
            try
            {
                LicenseXml decLicXml = new LicenseXml();
                string _connString = "";
                string _sznomkasupportskod = "";
                if (!_securityHelper.licenceValidationEnabled)
                {
                    if (!_securityHelper.IsAuthorized(connectionParams.Key))
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetERPConnectionString(connectionParams);
                }
                else
                {
                    decLicXml = _securityHelper.DecryptAndDeserialize();
                    if (connectionParams.Key != decLicXml.GetBase64SerialERP())
                        return Unauthorized();

                    _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                    _sznomkasupportskod = decLicXml.GetSerialERP();
                }

                DbHelper db = new DbHelper(_connString);
                db.DbUpgradeExecute();

                // The instances are filtered by StartDate, LastSynchronizationTime and the
                // synchronization templates from the body, in that argument order.
                List<HREventInstance> result = await _repo.GetHREventsInstances(_connString, connectionParams.StartDate, connectionParams.LastSynchronizationTime, connectionParams.SynchronizationTemplates);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę zdarzeń absencji pracownika w okresie
        /// </summary>
        [HttpPost]
        [Route("HREventsInstancesInPeriod")]
        public async Task<IHttpActionResult> GetHREventsInstancesInPeriod([FromBody] HREventInstanceInPeriod connectionParams)
        {
            try
            {
                LicenseXml decLicXml = new LicenseXml();
                string _connString = "";
                string _sznomkasupportskod = "";
                // This action does not read licenceValidationEnabled. It always requires the
                // license serial and reads from the web.config database.
                decLicXml = _securityHelper.DecryptAndDeserialize();
                if (connectionParams.Key != decLicXml.GetBase64SerialERP())
                    return Unauthorized();

                _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                _sznomkasupportskod = decLicXml.GetSerialERP();

                DbHelper db = new DbHelper(_connString);
                db.DbUpgradeExecute();

                // The request supplies a start date, a finish date and one employee id, and the
                // repository returns that employee's absence events for the period.
                List<HREventInstance> result = await _repo.GetHREventsInstancesInPeriod(_connString, connectionParams.StartDate, connectionParams.FinishDate, connectionParams.EmployeeId);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca dane dotyczące wykonania pracy przez pracowników
        /// </summary>
        [HttpPost]
        [Route("WorkTimeForEmployee")]
        public async Task<IHttpActionResult> GetWorkTimeForemployee([FromBody] WorkTimeForEmployeeModel connectionParams)
        {
            try
            {
                LicenseXml decLicXml = new LicenseXml();
                string _connString = "";
                string _sznomkasupportskod = "";
                // This action uses the license-only path, like HREventsInstancesInPeriod.
                decLicXml = _securityHelper.DecryptAndDeserialize();
                if (connectionParams.Key != decLicXml.GetBase64SerialERP())
                    return Unauthorized();

                _connString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                _sznomkasupportskod = decLicXml.GetSerialERP();

                DbHelper db = new DbHelper(_connString);
                db.DbUpgradeExecute();

                // Unlike the other repository calls, the employee id and dates come first and the
                // connection string is the last argument.
                List<WorkTimeForEmployee> result = await _repo.GetWorkTimeForEmployee(connectionParams.EmployeeId, connectionParams.StartDate, connectionParams.FinishDate, _connString);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        ///  Zwraca listę wzorców RCP dla pracownika
        /// </summary>
        [HttpPost]
        [Route("WorkTimePatternsInstances")]
        public async Task<IHttpActionResult> GetWorkTimePatternsInstances([FromBody] WorkTimePatternInstanceModel connectionParams)
        {
            try
            {
                // This action does not read licenceValidationEnabled. It always uses IsAuthorized
                // and the connection details in the request body.
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                    return Unauthorized();

                DbHelper db = new DbHelper(ConnectionStringHelper.GetERPConnectionString(connectionParams));
                db.DbUpgradeExecute();

                // Work-time data comes from WorkTimeRepository, not ImportRepository, and is
                // filtered by start date, last synchronization time and templates.
                List<WorkTimeModel> result = await _workTimeRepo.GetWorkTimeForEmployees(
                    ConnectionStringHelper.GetERPConnectionString(connectionParams), 
                    connectionParams.StartDate,
                    connectionParams.LastSynchronizationTime,
                    connectionParams.SynchronizationTemplates
                    );

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca definicje wzorców czasu pracy
        /// </summary>
        [HttpPost]
        [Route("WorkTimePatternsDefinitions")]
        public async Task<IHttpActionResult> GetWorkTimePatternsDefinitions([FromBody] WorkTimePatternDefinitionModel connectionParams)
        {
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                    return Unauthorized();

                DbHelper db = new DbHelper(ConnectionStringHelper.GetERPConnectionString(connectionParams));
                db.DbUpgradeExecute();

                // The pattern definitions come back as a single WorkTimeDefinitionModel, not a
                // list, and are limited by LastSynchronizationTime.
                WorkTimeDefinitionModel result = await _workTimeRepo.GetPatternDefinitions(
                    ConnectionStringHelper.GetERPConnectionString(connectionParams), 
                    connectionParams.LastSynchronizationTime
                    );

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę składników listy płac.
        /// </summary>
        [HttpPost]
        [Route("PayrollValues")]
        public async Task<IHttpActionResult> GetPayrollValues([FromBody] PayrollConnectionModel connectionParams)
        {
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                    return Unauthorized();

                DbHelper db = new DbHelper(ConnectionStringHelper.GetERPConnectionString(connectionParams));
                db.DbUpgradeExecute();

                // Payroll values are limited by the StartDate to FinishDate period, the last
                // synchronization time and the templates.
                List<PayrollValueModel> result = await _repo.GetPayrollValues(ConnectionStringHelper.GetERPConnectionString(connectionParams), connectionParams.StartDate, connectionParams.FinishDate, connectionParams.LastSynchronizationTime, connectionParams.SynchronizationTemplates);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę zleceń
        /// </summary>
        [HttpPost]
        [Route("OrdersDictionary")]
        public async Task<IHttpActionResult> GetOrdersDictionary([FromBody] SymfoniaHandelConnectionModel connectionParams)
        {
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                    return Unauthorized();

                // Unlike the other ERP actions, this one skips DbUpgradeExecute and queries
                // straight away. The order dictionary is filtered by StartDate and EndDate.
                List<DictionaryElement> result = await _repo.GetOrdersDictionary(ConnectionStringHelper.GetERPConnectionString(connectionParams), connectionParams.StartDate, connectionParams.EndDate);

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Sprawdza połączenie z serwisem
        /// </summary>
        [HttpGet]
        [Route("Ping")]
        public async Task<IHttpActionResult> Ping()
        {
            // No key check and no database access take place here: any caller gets a 200 with an
            // empty body.
            return Ok();
        }


        /// <summary>
        /// Zwraca listę pracowników z Płatnika.
        /// </summary>
        [HttpPost]
        [Route("R2PEmployees")]
        public async Task<IHttpActionResult> GetR2PEmployees([FromBody] R2PlatnikConnectionModel connectionParams)
        {
            try
            {
                // The R2P actions do no key check in the controller. The whole connection model
                // goes to the repository, which returns a tuple whose Item1 is the data and whose
                // Item2 is the HTTP status.
                var result = _repo.GetR2PEmployees(connectionParams);
                // The tuple parts are swapped to fit GetActionResult's parameter order, status
                // first and data second.
                return GetActionResult(result.Item2, result.Item1);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: R2PEmployees");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę składników listy płac w Płatniku.
        /// </summary>
        [HttpPost]
        [Route("R2PHRComponents")]
        public async Task<IHttpActionResult> GetR2PHRComponents([FromBody] R2PlatnikConnectionModel connectionParams)
        {
            try
            {
                // Same tuple handling as R2PEmployees, applied to the payroll components list.
                var result = _repo.GetR2HRComponents(connectionParams);
                return GetActionResult(result.Item2, result.Item1);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: R2PHRComponents");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }


        /// <summary>
        /// Zwraca wartości składników z Płatnika
        /// </summary>
        [HttpPost]
        [Route("R2PHRComponentsValuesAPI")]
        public async Task<IHttpActionResult> GetR2PHRComponentsValuesAPI([FromBody] R2PlatnikConnectionModel connectionParams)
        {
            try
            {
                var result = _repo.GetR2PHRComponentsValues(connectionParams);
                // This result is not passed through GetActionResult. Whatever the repository
                // returns is serialized into a 200 response as is.
                return Ok(result);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: R2PHRComponentsValues");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę zdarzeń Płatnika
        /// </summary>
        [HttpPost]
        [Route("R2PHREventsDefinitions")]
        public async Task<IHttpActionResult> GetR2PHREventsDefinitions([FromBody] R2PlatnikConnectionModel connectionParam)
        {
            try
            {
                // The definitions are fetched without any of the request's parameters, so every
                // call with any body returns the same list.
                List<HREventDefinition> result = await _repo.GetR2PHREvents();
                return Ok(result);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: R2PHREventsDefinitions");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę zdarzeń Płatnika o danym typie absencji.
        /// </summary>
        [HttpPost]
        [Route("R2PHREventsInstances")]
        public async Task<IHttpActionResult> GetR2PHREventsInstances([FromBody] R2PlatnikConnectionModelEventInstances connectionParam)
        {
            try
            {
                List<HREventInstance> result = await _repo.GetR2PHRAllEventInstances(connectionParam);
                // Brak listy: nieudane logowanie do Płatnika.
                if (result == null)
                    return Unauthorized();
                return Ok(result);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PHREventsInstances");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca wzorzec czasu pracy z Płatnika
        /// </summary>
        [HttpPost]
        [Route("R2PWorkTimePatternsInstances")]
        public async Task<IHttpActionResult> GetR2PWorkTimePatternsInstances([FromBody] R2PWorkTimePatternInstanceModel connectionParams)
        {
            try
            {
                // The awaited tuple is mapped to a response the same way as the other R2P actions.
                var result = await _workTimeRepo.GetR2PWorkTimeForEmployees(connectionParams);
                return GetActionResult(result.Item2, result.Item1);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PWorkTimePatternsInstances");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca wzorzec czasu pracy z Symfonii Kadry i Płace
        /// </summary>
        [HttpPost]
        [Route("WorkDays")]
        public async Task<IHttpActionResult> GetR2PWorkDays([FromBody] R2PWorkTimePatternInstanceModel connectionParams)
        {
            try
            {
                // This route calls the same repository method as R2PWorkTimePatternsInstances with
                // the same model, so both routes return the same data. Its error log entries also
                // carry the R2PWorkTimePatternsInstances label.
                var result = await _workTimeRepo.GetR2PWorkTimeForEmployees(connectionParams);
                return GetActionResult(result.Item2, result.Item1);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PWorkTimePatternsInstances");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca definicje wzorców czasu pracy
        /// </summary>
        [HttpPost]
        [Route("R2PWorkTimePatternsDefinitions")]
        public async Task<IHttpActionResult> GetR2PWorkTimePatternsDefinitions([FromBody] R2PWorkTimePatternDefinitionModel connectionParams)
        {
            try
            {
                // Pattern definitions are returned through the same status mapping as the other
                // R2P actions.
                var result = await _workTimeRepo.GetR2PPatternDefinitions(connectionParams);
                return GetActionResult(result.Item2, result.Item1);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PWorkTimePatternsDefinitions");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Zwraca listę składników listy płac.
        /// </summary>
        [HttpPost]
        [Route("R2PPayrollValues")]
        public async Task<IHttpActionResult> GetR2PPayrollValues([FromBody] R2PlatnikConnectionModelPayrollValues connectionParams)
        {
            try
            {
                // Payroll values from the R2P source go through the same tuple-to-response
                // mapping.
                var result = await _repo.GetR2PPayrollValues(connectionParams);
                return GetActionResult(result.Item2, result.Item1);
            }
            catch (Exception ex)
            {
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, "Błąd: GetR2PPayrollValues");
                CustomLogging.LogMessage(CustomLogging.TracingLevel.ERROR, ex);
                return InternalServerError(ex);

            }
        }

        /// <summary>
        /// Maps a repository status to a Web API result. Only OK carries the data. NotFound,
        /// Unauthorized and BadRequest return an empty body even when data is not null.
        /// </summary>
        private IHttpActionResult GetActionResult(HttpStatusCode statusCode, object data)
        {
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    return Ok(data);

                case HttpStatusCode.NotFound:
                    return NotFound();

                case HttpStatusCode.Unauthorized:
                    return Unauthorized();

                case HttpStatusCode.BadRequest:
                    return BadRequest();

                default:
                    // Any status not listed above, for example Forbidden or InternalServerError,
                    // falls through to an empty 200. So (list, HttpStatusCode.Forbidden) reaches
                    // the caller as a success with no body.
                    return Ok();
            }
        }
    }
}
