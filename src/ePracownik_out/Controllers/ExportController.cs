/*
 * Exposes POST and DELETE endpoints under the Export prefix that take JSON bodies and write HR
 * data (component values, UCP settlements, events and work time) into an ERP system. Most actions
 * follow the same path. They check the body's key with SecurityHelper and log the received
 * collection at debug level. They then open an HRFrameworkScope from the body's server, database
 * and ERP credentials, make one save or delete call, log the user off and return the call's result
 * with 200. If anything throws, they log off when a scope was opened and return 500. The R2P
 * actions skip the key check and the scope and pass the whole body model to
 * R2PUpdateDataRepository.
 */
using ePracownik_out.Data;
using ePracownik_out.Logging;
using ePracownik_out.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using static ePracownik_out.Logging.CustomLogging;

namespace ePracownik_out.Controllers
{
    /// <summary>
    /// AllowAnonymous lets every request past framework authorization, so any access check happens
    /// inside each action against the key carried in the body; the R2P actions below do none in
    /// this controller.
    /// </summary>
    [AllowAnonymous]
    [RoutePrefix("Export")]
    public class ExportController : ApiController
    {

        /// <summary>
        /// These helpers are created along with the controller instance, and Web API builds a
        /// controller per request by default, so no state in them is shared between requests.
        /// </summary>
        SecurityHelper _securityHelper = new SecurityHelper();
        WorkTimeRepository _workTimeRepo = new WorkTimeRepository();
        /// <summary>
        /// Used only by the R2P actions, which hand it the entire request model instead of opening
        /// an HRFrameworkScope themselves.
        /// </summary>
        R2PUpdateDataRepository _r2pUpdateDataRepository = new R2PUpdateDataRepository();

        [HttpPost]
        [Route("HRComponentsValuesAPI")]
        public IHttpActionResult SaveHRComponentsValuesAPI([FromBody] UpdateHRDataModel connectionParams)
        {
            // Declared outside the try so the catch block can still log off a session that
            // GetInstance opened before a later step failed.
            HRFrameworkScope scope = null;
            try
            {
                // The key check runs before anything is logged or any ERP session is opened, so a
                // rejected request returns 401 without touching the ERP; a missing body leaves
                // connectionParams null, this line throws, and the catch returns 500.
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                {
                    return Unauthorized();
                }
                LogMessage(TracingLevel.DEBUG, "Aktualizacja danych kadrowych (HRComponentsValuesAPI)");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.HRDataCollection));
                // Opens a session in the ERP firm named by the body's connection fields; from here
                // on every exit path has to reach CloseFirmLogOffUser.
                scope = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                var retRes = scope.SaveHRDataCollection(connectionParams.HRDataCollection);
                // Logging off before returning keeps the ERP session from outliving the request;
                // if SaveHRDataCollection throws, the catch block does the logoff instead.
                scope.CloseFirmLogOffUser();
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                // The null check covers failures that happen before scope is assigned, such as a
                // throw from IsAuthorized, where there is no session to close.
                if (scope != null) scope.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Same flow and request model as HRComponentsValuesAPI, but it saves through
        /// SaveHRDataCollection2 and logs under its own route name.
        /// </summary>
        [HttpPost]
        [Route("HRComponentsValues")]
        public IHttpActionResult SaveHRComponentsValuesAPINew([FromBody] UpdateHRDataModel connectionParams)
        {
            HRFrameworkScope scope = null;
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                {
                    return Unauthorized();
                }
                LogMessage(TracingLevel.DEBUG, "Aktualizacja danych kadrowych (HRComponentsValues)");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.HRDataCollection));
                scope = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                var retRes = scope.SaveHRDataCollection2(connectionParams.HRDataCollection);
                scope.CloseFirmLogOffUser();
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                if (scope != null) scope.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Unlike the HR component actions, this one does not log the received collection before
        /// saving.
        /// </summary>
        [HttpPost]
        [Route("HRUcpSettlementsAPI")]
        public IHttpActionResult SaveHRUcpSettlementsCollection([FromBody] UpdateHRUcpSettlementModel connectionParams)
        {
            HRFrameworkScope scope = null;
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                {
                    return Unauthorized();
                }
                scope = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                // Besides the collection, the save receives a connection string that
                // ConnectionStringHelper builds from the same body fields used for the scope.
                var retRes = scope.SaveHRUcpSettlementsCollectionByXML(connectionParams.HRUcpSettlementCollection, ConnectionStringHelper.GetERPConnectionString(connectionParams));
                scope.CloseFirmLogOffUser();
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                if (scope != null) scope.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Works in two modes chosen by licenceValidationEnabled, which decides both how the caller
        /// is checked and where the ERP connection details come from.
        /// </summary>
        [HttpPost]
        [Route("HREventsAPI")]
        public IHttpActionResult SaveHREventsValuesAPI([FromBody] UpdateHREventModel connectionParams)
        {
            HRFrameworkScope scope = null;
            try
            {
                LicenseXml licenceData = new LicenseXml();
                string connectionString = "";
                string userErp = "";
                // With licence validation off, the key is checked by IsAuthorized as in the other
                // actions; with it on, the key must instead equal the Base64 serial read from the
                // decrypted licence.
                if (!_securityHelper.licenceValidationEnabled)
                {
                    if (!_securityHelper.IsAuthorized(connectionParams.Key))
                    {
                        return Unauthorized();
                    }
                }
                else
                {
                    licenceData = _securityHelper.DecryptAndDeserialize();
                    // The != operator compares strings ordinally, so the key must match the
                    // licence serial exactly, including case and Base64 padding.
                    if (connectionParams.Key != licenceData.GetBase64SerialERP())
                    {
                        return Unauthorized();
                    }
                    connectionString = ConnectionStringHelper.GetConnectionStringFromWebConfig();
                    userErp = licenceData.GetSerialERP();
                }
                LogMessage(TracingLevel.DEBUG, "Import zdarzeń");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.HREventCollection));
                // This branch must mirror the one above: in licence mode the body's server and
                // credentials are ignored and the session uses the values ConnectionStringHelper
                // supplies.
                if (!_securityHelper.licenceValidationEnabled)
                {
                    scope = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                }
                else
                {
                    scope = HRFrameworkScope.GetInstance(ConnectionStringHelper.SymfServer(), ConnectionStringHelper.SymfDatabase(), ConnectionStringHelper.SymfUser(), ConnectionStringHelper.SymfPassword());

                }
                var retRes = scope.SaveHREventsCollection(connectionParams.HREventCollection);
                scope.CloseFirmLogOffUser();
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                if (scope != null) scope.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// A DELETE that reads its data from the request body, so clients must send a JSON body
        /// with the delete request.
        /// </summary>
        [HttpDelete]
        [Route("DeleteHREventsAPI")]
        public IHttpActionResult DeleteHREventsValuesAPI([FromBody] HRDeleteEventModel connectionParams)
        {
            HRFrameworkScope scope = null;
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                {
                    return Unauthorized();
                }
                scope = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                // Here the connection string is the first argument, whereas the settlement save
                // takes it second.
                var retRes = scope.DeleteHREventsCollection(ConnectionStringHelper.GetERPConnectionString(connectionParams), connectionParams.HREventCollection);
                scope.CloseFirmLogOffUser();
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                if (scope != null) scope.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        [HttpPost]
        [Route("WorkTimeAPI")]
        public IHttpActionResult SaveWorkTimeAPI([FromBody] UpdateWorkTimeModel connectionParams)
        {
            // Same authorize, log, open, save, log off sequence as the other scope-based actions,
            // applied to the work time collection.
            HRFrameworkScope scope = null;
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                {
                    return Unauthorized();
                }
                LogMessage(TracingLevel.DEBUG, "Aktualizacja grafików w KIP");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.WorkTimeCollection));
                scope = HRFrameworkScope.GetInstance(connectionParams.Server, connectionParams.InitialCatalog, connectionParams.UserErp, connectionParams.PasswordErp);
                var retRes = scope.SaveWorkTime(connectionParams.WorkTimeCollection);
                scope.CloseFirmLogOffUser();
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                if (scope != null) scope.CloseFirmLogOffUser();
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Needs no HRFrameworkScope: the repository works directly on a connection string built
        /// from the body, so the catch has no session to close and success returns an empty 200.
        /// </summary>
        [HttpDelete]
        [Route("DeleteRedundantWorkTime")]
        public IHttpActionResult DeleteRedundantWorkTime([FromBody] HRDefinitionDataModel connectionParams)
        {
            try
            {
                if (!_securityHelper.IsAuthorized(connectionParams.Key))
                {
                    return Unauthorized();
                }
                _workTimeRepo.DeleteRedundantWorkTime(ConnectionStringHelper.GetERPConnectionString(connectionParams));
                return Ok();
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// The R2P actions have no key check and no scope; they log the data, pass the whole model
        /// to the repository and log the exception at error level before returning 500.
        /// </summary>
        [HttpPost]
        [Route("R2PHRComponentsValuesAPI")]
        public IHttpActionResult SaveR2PHRComponentsValuesAPI([FromBody] UpdateR2PlatnikHRDataModel connectionParams)
        {
            // A null body makes the serialization line throw, and this catch turns that into a 500
            // after logging.
            try
            {
                LogMessage(TracingLevel.DEBUG, "Aktualizacja danych kadrowych");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.HRDataCollection));
                // The full model goes to the repository, which takes whatever connection details
                // it needs from the body itself.
                var retRes = _r2pUpdateDataRepository.SaveHRDataCollection(connectionParams);
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                LogMessage(TracingLevel.ERROR, "Błąd: SaveR2PHRComponentsValuesAPI");
                LogMessage(TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        [HttpPost]
        [Route("R2PHREventsAPI")]
        public IHttpActionResult SaveR2PHREventsValuesAPI([FromBody] UpdateR2PlatnikHREventModel connectionParams)
        {
            try
            {
                LogMessage(TracingLevel.DEBUG, "Import zdarzeń");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.HREventCollection));
                var retRes = _r2pUpdateDataRepository.SaveHREventsCollection(connectionParams);
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                LogMessage(TracingLevel.ERROR, "Błąd: SaveR2PHREventsValuesAPI");
                LogMessage(TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Delete counterpart of R2PHREventsAPI; like it, it has no key check in this action.
        /// </summary>
        [HttpDelete]
        [Route("DeleteR2PHREventsAPI")]
        public IHttpActionResult DeleteR2PHREventsValuesAPI([FromBody] R2PHRDeleteEventModel connectionParams)
        {
            try
            {
                LogMessage(TracingLevel.DEBUG, "Usuwanie zdarzeń");

                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.HREventCollection));
                var retRes = _r2pUpdateDataRepository.DeleteHREventsCollection(connectionParams);
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                LogMessage(TracingLevel.ERROR, "Błąd: DeleteR2PHREventsValuesAPI");
                LogMessage(TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Returns the repository's whole result with 200, whatever status that result carries
        /// inside.
        /// </summary>
        [HttpPost]
        [Route("R2PWorkTimeAPI")]
        public IHttpActionResult SaveR2PWorkTimeAPI([FromBody] R2PUpdateWorkTimeModel connectionParams)
        {
            try
            {
                LogMessage(TracingLevel.DEBUG, "Aktualizacja grafików w KIP");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.WorkTimeCollection));
                var retRes = _r2pUpdateDataRepository.SaveWorkTime(connectionParams);
                return Ok(retRes);
            }
            catch (Exception ex)
            {
                LogMessage(TracingLevel.ERROR, "Błąd: SaveR2PWorkTimeAPI");
                LogMessage(TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Calls the same repository method as R2PWorkTimeAPI, but maps the status code carried in
        /// the result onto the HTTP response instead of always answering 200.
        /// </summary>
        [HttpPost]
        [Route("WorkDays")]
        public async Task<IHttpActionResult> SaveR2PWorkDays([FromBody] R2PUpdateWorkTimeModel connectionParams)
        {
            try
            {
                LogMessage(TracingLevel.DEBUG, "Aktualizacja grafików w R2P");
                LogMessage(TracingLevel.DEBUG, "--- Otrzymane dane: ---");
                LogMessage(TracingLevel.DEBUG, JsonConvert.SerializeObject(connectionParams.WorkTimeCollection));
                var retRes = _r2pUpdateDataRepository.SaveWorkTime(connectionParams);
                // SaveWorkTime returns a pair whose Item1 is the payload and Item2 an
                // HttpStatusCode; for example a result of (data, NotFound) yields a bare 404 and
                // drops the data.
                return GetActionResult(retRes.Item2, retRes.Item1);
            }
            catch (Exception ex)
            {
                LogMessage(TracingLevel.ERROR, "Błąd: SaveR2PWorkTimeAPI");
                LogMessage(TracingLevel.ERROR, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Only the OK case sends the data back; NotFound, Unauthorized and BadRequest return empty
        /// responses with those codes.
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
                // Any other code, such as HttpStatusCode.Conflict or InternalServerError, becomes
                // a 200 with no body, so both the original status and the data are lost.
                default:
                    return Ok();
            }
        }
    }
}
