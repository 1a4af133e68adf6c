using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using MarsFramework;
using MarsFramework.Entities;
using MarsFramework.Helpers;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.PointsBank;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Enums;

using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;
using Participant = Obvifen.MMS.Entities.PointsBank.Participant;
using ValdaTro.ProviderObjects;

namespace ValdaTro
{
    /// <summary>
    /// The Following methods are called by MARS application
    /// </summary>
    public class ValdaTroPointBankService : MarshalByRefObject, IPointsBankImpl, IImpl, IDisposable
    {
        /// <summary>
        /// Event handed in by the current MARS call. Every typed operation stores it here before
        /// doing anything else. Validation logging, the stub log entries and
        /// InitializeProviderEvent read it later. It therefore holds the event of the most recent
        /// call made on this instance.
        /// </summary>
        private IEvent marsEvent;
        /// <summary>
        /// Child event for the provider HTTP call in progress. InitializeProviderEvent creates it
        /// and UpdateProviderEvent finishes it. It is replaced on every Invoke call rather than
        /// kept per request, so it must be initialized before an Invoke method reads or updates it.
        /// </summary>
        private IEvent providerEvent;
        /// <summary>
        /// Set by Dispose(bool); no method in this class reads it.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// One JavaScriptSerializer shared by all operations. It turns request objects into JSON
        /// bodies for the POST calls and maps reply text onto provider response and ErrorResponse
        /// types.
        /// </summary>
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        #region Methods

            /// <summary>
            ///  Current class Services for the AccountInfo reward type.
            /// </summary>
            /// <param name="data">This parameter is used to take the input
            ///			 for the searchOptions and apploication Data</param>
            /// <returns>
            ///  AccountInfoSearch.
            /// </returns>

        public AccountInfoSearchResult AccountInfo(ImplementationDataObject data)
        {

            // Entry point used through ImplementationDataObject. MethodData is cast with as, so a
            // payload of another type arrives at the typed overload as null. Validation then
            // throws on the null identity, and the catch below handles it. The catch has no
            // rethrow, so exceptions from the overload end as a PROCESS_FAILURE result instead of
            // reaching MARS.
            AccountInfoSearchResult accountInfoResponse = null;
            try
            {
                // The payload, application data and event are unpacked here; data itself must be
                // non-null, or the NullReferenceException is caught below like any other failure.
                accountInfoResponse = AccountInfo(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                // The overload threw before its return value was assigned, so a new result object
                // is created here to carry the failure status.
                if (accountInfoResponse == null)
                {
                    accountInfoResponse = new AccountInfoSearchResult();
                }
                // These keys are substituted into the detail part of the PROCESS_FAILURE string by
                // PopulateStatus. Each key text found in the detail is replaced by its value, and
                // braces are then stripped. For example, a hypothetical detail "{ErrorCode}:
                // {ErrorDescription}" with code 42 would read "42: ProcessingError".
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                // The value is the numeric prefix of the same PROCESS_FAILURE string, so the
                // detail text repeats the status code set on the result.
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                accountInfoResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                // Logged against marsEvent at Critical severity with the exception attached; the
                // current AppDomain's friendly name identifies where the failure happened.
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            // Either the overload's own result, whose status already describes validation or
            // provider outcomes, or the PROCESS_FAILURE result built in the catch.
            return accountInfoResponse;

        }

        /// <summary>
        ///  Current class Services for the CancelPoints reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  CancelPointsSearch.
        /// </returns>

        public CancelPointsSearchResult CancelPoints(ImplementationDataObject data)
        {
            // Same error handling as the AccountInfo entry point, with a CancelPointsSearchOptions
            // payload. The typed CancelPoints overload is private, so this method is the only way
            // to cancel points from outside the class.
            CancelPointsSearchResult cancelPointsResponse = null;
            try
            {
                // Exceptions from the request builder surface here and become PROCESS_FAILURE. One
                // example is long.Parse on an order id such as "A12".
                cancelPointsResponse = CancelPoints(data.MethodData as CancelPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (cancelPointsResponse == null)
                {
                    cancelPointsResponse = new CancelPointsSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                cancelPointsResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return cancelPointsResponse;

        }

        /// <summary>
        ///  Current class Services for the Demographics reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  DemographicsSearch.
        /// </returns>
        public DemographicsSearchResult Demographics(ImplementationDataObject data)
        {
            // Same shape as the AccountInfo entry point with a ParticipantIdentity payload.
            // Demographics and AccountInfo send identical GET requests and differ only in which
            // reply fields they map.
            DemographicsSearchResult demographicsResponse = null;
            try
            {
                // A null or mistyped payload fails in ValidateDemographicsRequest, and the
                // resulting exception is turned into PROCESS_FAILURE below.
                demographicsResponse = Demographics(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (demographicsResponse == null)
                {
                    demographicsResponse = new DemographicsSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                demographicsResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return demographicsResponse;

        }

        /// <summary>
        ///  Current class Services for the PointBalance reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  PointBalanceSearch.
        /// </returns>
        public PointBalanceSearchResult PointBalance(ImplementationDataObject data)
        {
            // Entry point for balance lookups; the payload is a ParticipantIdentity, and only the
            // account identifier and ClientIdentifier attribute reach the provider.
            PointBalanceSearchResult pointsBalanceResponse = null;
            try
            {
                // A payload that is not a ParticipantIdentity becomes null and makes
                // ValidatePointBalanceRequest throw, so the caller gets PROCESS_FAILURE rather
                // than a validation status.
                pointsBalanceResponse = PointBalance(data.MethodData as ParticipantIdentity, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (pointsBalanceResponse == null)
                {
                    pointsBalanceResponse = new PointBalanceSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                pointsBalanceResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return pointsBalanceResponse;
        }

        /// <summary>
        ///  Current class Services for the RedeemPoints reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  RedeemPointsSearch.
        /// </returns>
        public RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data)
        {
            // Only failures the typed RedeemPoints overload does not convert itself reach this
            // catch. Examples are null nested options and order ids beyond Int64 range.
            // Non-numeric order ids are answered inside the overload with DATA_VALIDATION_ERROR.
            RedeemPointsSearchResult redeemPointsResponse = null;
            try
            {
                // The payload must be RedeemPointsSearchOptions with redemptionDetails,
                // orderInformation, redemptionInformation and participantIdentity all present,
                // because validation dereferences each of them.
                redeemPointsResponse = RedeemPoints(data.MethodData as RedeemPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (redeemPointsResponse == null)
                {
                    redeemPointsResponse = new RedeemPointsSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                redeemPointsResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return redeemPointsResponse;
        
        }

        /// <summary>
        ///  Current class Services for the ReturnPoints reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  ReturnPointsSearch.
        /// </returns>
        public ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data)
        {
            // Entry point for returning points. Unlike RedeemPoints, ReturnPoints has no special
            // case for format errors. A non-numeric current order id makes Convert.ToInt64 throw
            // in BuildReturnPointsRequest, and that ends here as PROCESS_FAILURE.
            ReturnPointsSearchResult returnPointsResponse = null;
            try
            {
                // searchOptions must be non-null: the typed overload reads
                // searchOptions.participantIdentity before any validation.
                returnPointsResponse = ReturnPoints(data.MethodData as ReturnPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                // The result is allocated unconditionally; since the overload threw before
                // returning, the outcome is the same as the null check used by the other entry
                // points.
                returnPointsResponse = new ReturnPointsSearchResult();
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                returnPointsResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return returnPointsResponse;

        }

        /// <summary>
        ///  Current class Services for the ReversePoints reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  ReversePointsSearch.
        /// </returns>
        public ReversePointsSearchResult ReversePoints(ImplementationDataObject data)
        {
            // The typed overload only reports NOT_IMPLEMENTED. This catch is reached only if data
            // is null or building or logging that status throws.
            ReversePointsSearchResult reversePointsResponse = null;
            try
            {
                reversePointsResponse = ReversePoints(data.MethodData as ReversePointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (reversePointsResponse == null)
                {
                    reversePointsResponse = new ReversePointsSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                reversePointsResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return reversePointsResponse;

        }

        /// <summary>
        ///  Current class Services for the TransactionHistory reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  TransactionHistorySearch.
        /// </returns>
        public TransactionSearchResult TransactionHistory(ImplementationDataObject data)
        {
            // Entry point for a NOT_IMPLEMENTED operation; no provider call is made for
            // transaction history, whatever the search options contain.
            TransactionSearchResult transactionHistoryResponse = null;
            try
            {
                // The options are passed along but the typed overload does not inspect them.
                transactionHistoryResponse = TransactionHistory(data.MethodData as TransactionSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (transactionHistoryResponse == null)
                {
                    transactionHistoryResponse = new TransactionSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                transactionHistoryResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return transactionHistoryResponse;

        }

        /// <summary>
        ///  Current class Services for the ServiceStatusCheck reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  ServiceStatusCheckSearch.
        /// </returns>
        public ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data)
        {
            // Like the other stub operations, it returns NOT_IMPLEMENTED without contacting the
            // provider. A status check through this method says nothing about provider
            // availability.
            ServiceStausSearchResult serviceStatusCheckResponse = null;
            try
            {
                serviceStatusCheckResponse = ServiceStatusCheck(data.MethodData as ServiceStatusCheckSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (serviceStatusCheckResponse == null)
                {
                    serviceStatusCheckResponse = new ServiceStausSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                serviceStatusCheckResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return serviceStatusCheckResponse;
        }

        /// <summary>
        ///  Current class Services for the HoldPoints reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  HoldPointsSearch.
        /// </returns>
        public HoldPointsSearchResult HoldPoints(ImplementationDataObject data)
        {
            // HoldPoints never reaches the provider; its result carries only the NOT_IMPLEMENTED
            // status unless the stub itself throws.
            HoldPointsSearchResult holdPointsResponse = null;
            try
            {
                holdPointsResponse = HoldPoints(data.MethodData as HoldPointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (holdPointsResponse == null)
                {
                    holdPointsResponse = new HoldPointsSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                holdPointsResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return holdPointsResponse;

        }

        /// <summary>
        ///  Current class Services for the IssuePoints reward type.
        /// </summary>
        /// <param name="data">This parameter is used to take the input
        ///			 for the searchOptions and apploication Data</param>
        /// <returns>
        ///  IssuePointsSearch.
        /// </returns>
        public IssuePointsSearchResult IssuePoints(ImplementationDataObject data)
        {
            // If the NOT_IMPLEMENTED path throws, this catch gives PROCESS_FAILURE with the same
            // ValdaTro parameters as the other entry points.
            IssuePointsSearchResult issuePointsResponse = null;
            try
            {
                issuePointsResponse = IssuePoints(data.MethodData as IssuePointsSearchOptions, data.appData, data.iEvent);
            }
            catch (Exception ex)
            {
                if (issuePointsResponse == null)
                {
                    issuePointsResponse = new IssuePointsSearchResult();
                }
                Dictionary<string, string> paramCollection = new Dictionary<string, string>();
                paramCollection.Add("ExternalServiceCallName", "ValdaTro");
                paramCollection.Add("ErrorCode", GetStatusCodeFromErrorMessage(ErrorFields.PROCESS_FAILURE).ToString());
                paramCollection.Add("ErrorDescription", "ProcessingError");
                issuePointsResponse.status = PopulateStatus(ErrorFields.PROCESS_FAILURE, paramCollection, true);
                MarsFramework.Helpers.EventServiceHelper.MakeLogEntry(
                 "ProcessingError", marsEvent,
                 ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return issuePointsResponse;
        }

        #endregion
        #region AccountInfo

        /// <summary>
        /// This method validates AccountInfo search.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>        
        /// <returns>
        ///  AccountInfoSearch.
        /// </returns>
        public AccountInfoSearchResult AccountInfo(ParticipantIdentity participantIdentity,
            ApplicationData appData, IEvent iEvent)
        {
            // Runs validate, build, call and map in that order. The initialized result is returned
            // only when validation fails, because ProcessAccountInfoResponse builds a fresh object
            // on the success path. The try/catch only rethrows, so any exception passes unchanged
            // to the entry point above.
            AccountInfoSearchResult accountInfoResponse = null;
            try
            {
                // Must come first: ValidateAccountInfoRequest logs against marsEvent, and the
                // provider event is created as a child of it.
                marsEvent = iEvent;
                // Echoes the caller's identity so that a validation failure still reports which
                // account was asked about.
                accountInfoResponse = InitializeAccountInfoResponse(participantIdentity);
                ServiceStatus serviceCallStatus = ValidateAccountInfoRequest(participantIdentity);
                // Statuses are compared by numeric code: the code PopulateStatus parsed is checked
                // against the numeric prefix of the SUCCESS string.
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    AccountInfoRequest accountInfoRequest = BuildAccountInfoRequest(
                        participantIdentity, appData);
                    // The provider-built result replaces the initialized one, including its
                    // participant, so the caller's identity object is not returned on this path.
                    accountInfoResponse = ProcessAccountInfoResponse(accountInfoRequest);
                }
                else
                {
                    // Validation failure: the provider is never called and no provider event is
                    // created.
                    accountInfoResponse.status = serviceCallStatus;
                }
            }
            catch
            {
                throw;
            }
            return accountInfoResponse;
        }

        /// <summary>
        /// This method is used to initialize AccountInfo response.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Account Info SearchResult
        /// </returns>
        private AccountInfoSearchResult InitializeAccountInfoResponse(ParticipantIdentity participantIdentity)
        {
            AccountInfoSearchResult accountInfoResponse = null;
            try
            {
                // participant is always created, so callers reading result.participant never see
                // null; the identity is attached only when one was given.
                accountInfoResponse = new AccountInfoSearchResult();
                accountInfoResponse.participant = new Participant();
                if (participantIdentity != null)
                {
                    accountInfoResponse.participant.participantIdentity = participantIdentity;
                }

            }
            catch
            {
                throw;
            }
            return accountInfoResponse;

        }

        /// <summary>
        /// This method validates the account info request
        /// </summary>
        /// <param name="participantIdentity">This parameter is used to take the input
        /// for the participantIdentity</param>
        /// <returns>
        /// Service status
        /// </returns>
        private ServiceStatus ValidateAccountInfoRequest(ParticipantIdentity participantIdentity)
        {
            ServiceStatus status = null;
            try
            {
                // participantIdentity is dereferenced directly. A null identity throws
                // NullReferenceException, which the public entry point turns into PROCESS_FAILURE.
                // Whitespace-only identifiers such as "  " count as missing.
                if (!string.IsNullOrWhiteSpace(
                  participantIdentity.accountIdentifier))
                {
                    // With null parameters, PopulateStatus keeps the SUCCESS detail text exactly
                    // as written, braces included.
                    status = PopulateStatus(ErrorFields.
                     SUCCESS, null, true);
                }
                else
                {
                    // An empty dictionary behaves like null here: the substitution loop never
                    // runs, so braces in the PARTICIPANT_ERROR detail are not stripped.
                    status = PopulateStatus(ErrorFields.PARTICIPANT_ERROR,new  Dictionary<string, string>(), true);
                    // Logged at Critical against marsEvent with a fixed message, before any
                    // provider event is created for this request.
                    EventServiceHelper.MakeLogEntry(
                        "Account Info - Missing AccountIdentifier(s)", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing AccountIdentifier(s)", Severity.Critical);
                }
            }
            catch
            {
                throw;
            }
            return status;
        }

        /// <summary>
        /// This method is used to build the account info request.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Account Info Request
        /// </returns>
        private AccountInfoRequest BuildAccountInfoRequest(
            ParticipantIdentity participantIdentity, ApplicationData appData)
        {
            AccountInfoRequest accountInfoRequest = null;
            try
            {
                accountInfoRequest = new AccountInfoRequest();
                // The empty-string fallback is not reached in this flow, because validation has
                // already dereferenced the identity.
                accountInfoRequest.AccountNumber = participantIdentity != null ? participantIdentity.accountIdentifier : string.Empty;
                // ClientIdentifier comes from the application data attributes. When it is absent,
                // ClientID is an empty string and is sent as an empty query value.
                // GetAttributeValueByCd is called twice, once for the test and once for the value.
                accountInfoRequest.ClientID = appData.
                 GetAttributeValueByCd(
                 "ClientIdentifier") != null ? appData.
                 GetAttributeValueByCd(
                 "ClientIdentifier") : string.Empty;
            }
            catch (Exception)
            {

                throw;
            }

            return accountInfoRequest;
        }

        /// <summary>
        /// This method is used to process the account info response.
        /// </summary>
        /// <param name="accountInfoRequest">This parameter is used to take the input
        /// for the accountInfoRequest</param>
        /// <returns>
        /// Account Info Response
        /// </returns>
        private AccountInfoSearchResult ProcessAccountInfoResponse(AccountInfoRequest accountInfoRequest)
        {
            ServiceStatus svcCallStatus = null;
            AccountInfoResponse valdaTroResponse;
            // A new result is built here rather than reusing the one AccountInfo initialized, so
            // on success the identity comes from the provider reply, not from the request.
            AccountInfoSearchResult accountInfoResponse = new AccountInfoSearchResult();
            try
            {

                // The out status tells whether an HTTP exchange completed and was parsed; the
                // provider's own error flag in the reply is checked separately below.
                valdaTroResponse = InvokeValdaTroForAccountInfo(accountInfoRequest, out svcCallStatus);
                // Only SUCCESS from the invoke step means valdaTroResponse is worth reading.
                // TIMEOUT or SUBSYTEM_EXCEPTION is copied straight onto the result in the else
                // branch.
                if (svcCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    // If the call succeeded but no object came back, nothing below runs and the
                    // result is returned with its status unset.
                    if (valdaTroResponse != null)
                    {
                        // Error is true both for failures the provider reports and for non-2xx
                        // HTTP replies. The invoke step stamps the latter with ErrorCode "0",
                        // which maps to SUBSYTEM_EXCEPTION.
                        if (valdaTroResponse.Error)
                        {
                            // The provider code chooses the MARS status, and the provider's
                            // message becomes its only detail line; participant stays null on this
                            // path.
                            accountInfoResponse.status = GetMarsStatusFromValdaTroResponse(valdaTroResponse.ErrorCode.ToString(), valdaTroResponse.ErrorMessage);
                        }
                        else
                        {
                            // The nested objects are created before the null checks on Account and
                            // Participant. Consumers therefore get empty containers rather than
                            // nulls when the provider omits those sections.
                            accountInfoResponse.participant = new Participant();
                            accountInfoResponse.participant.participantIdentity = new ParticipantIdentity();
                            accountInfoResponse.participant.pointBalance = new ParticipantPointBalance();
                            if (valdaTroResponse.Account != null)
                            {
                                // A missing account number becomes an empty string here, whereas
                                // ProcessDemographicsResponse keeps it null.
                                accountInfoResponse.participant.participantIdentity.accountIdentifier = valdaTroResponse.Account.AccountNumber ?? string.Empty;
                                // The balance is written with ToString, so the MARS side receives
                                // it as text; a balance of 1250 becomes "1250".
                                accountInfoResponse.participant.pointBalance.pointBalance = valdaTroResponse.Account.PointBalance.ToString();
                            }
                            // The contact structure is built even without a Participant section,
                            // leaving an empty name and no address or phone collections.
                            accountInfoResponse.participant.contactInformation = new IndividualInformation();
                            accountInfoResponse.participant.contactInformation.contactInformation =
                             new ParticipantDemographics();
                            accountInfoResponse.participant.contactInformation.contactInformation.contactName =
                              new ContactName();
                            if (valdaTroResponse.Participant != null)
                            {
                                // Name parts fall back to empty strings; the provider's
                                // MiddleInitial is stored in middleName.
                                accountInfoResponse.participant.contactInformation.contactInformation.contactName.firstName = valdaTroResponse.Participant.FirstName ?? string.Empty;
                                accountInfoResponse.participant.contactInformation.contactInformation.contactName.lastName = valdaTroResponse.Participant.LastName ?? string.Empty;
                                accountInfoResponse.participant.contactInformation.contactInformation.contactName.middleName = valdaTroResponse.Participant.MiddleInitial ?? string.Empty;
                                // The addresses collection is assigned twice. The second
                                // assignment, below, is the one that receives the address.
                                accountInfoResponse.participant.contactInformation.contactInformation.
                                 addresses = new Collection<Address>();
                                // The email address falls back to an empty string when the
                                // provider omits it.
                                accountInfoResponse.
                                 participant.contactInformation.contactInformation.emailAddress = valdaTroResponse.Participant.EmailAddress ?? string.Empty;

                                accountInfoResponse.participant.contactInformation.contactInformation.
                                 contactNumbers= new Collection<ContactNumber>();
                                ContactNumber number = new ContactNumber();
                                // The day phone is the only number mapped, and it is always tagged
                                // HOME.
                                number.phoneNumber = valdaTroResponse.Participant.DayPhoneNumber.ToString() ?? string.Empty;
                                number.phoneType = PhoneType.HOME;
                                accountInfoResponse.
                                  participant.contactInformation.
                                 contactInformation.
                                 contactNumbers.
                                 Add(number);

                                accountInfoResponse.participant.contactInformation.contactInformation.
                                 addresses = new Collection<Address>();
                                Address address = new Address();
                                // One address is built from the flat participant fields;
                                // PostalClientID supplies postalCode, and each missing part
                                // becomes an empty string.
                                address.addressLine1 = valdaTroResponse.Participant.AddressLine1 ?? string.Empty;
                                address.addressLine2 = valdaTroResponse.Participant.AddressLine2 ?? string.Empty;
                                address.city = valdaTroResponse.Participant.City ?? string.Empty;
                                address.countryCode = valdaTroResponse.Participant.CountryCode ?? string.Empty;
                                address.postalCode = valdaTroResponse.Participant.PostalClientID ?? string.Empty;
                                address.stateProvince = valdaTroResponse.Participant.StateProvince ?? string.Empty;
                                accountInfoResponse.
                                   participant.contactInformation.contactInformation.addresses.
                                   Add(address);
                            }
                            // SUCCESS is set last, after all mapping, so the status only claims
                            // success once the result is filled.
                            accountInfoResponse.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
                        }
                    }
                }
                else
                {
                    // A TIMEOUT or SUBSYTEM_EXCEPTION from the invoke step is passed on unchanged,
                    // with participant left null.
                    accountInfoResponse.status = svcCallStatus;
                }
                return accountInfoResponse;
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        ///   This method validates AccountInfo service call.
        /// </summary>
        ///
        /// This parameter is used to take the input
        /// for the svcRequest</param>
        /// <returns>
        ///	 ValdaTrovice Request.
        /// </returns>
        private AccountInfoResponse InvokeValdaTroForAccountInfo(AccountInfoRequest accountInfoRequest, out ServiceStatus serviceCallStatus)
        {
            // Sends the GET request and converts every outcome into a response object plus an out
            // status. serviceCallStatus is assigned first because an out parameter must be set on
            // every path, including the catches.
            AccountInfoResponse result = null;
            serviceCallStatus = new ServiceStatus();
            ErrorResponse errorRes;
            string baseAddress = string.Empty;
            // A missing BaseAddress setting leaves an empty string. new Uri("") below then throws
            // UriFormatException inside the try, which the general catch reports as
            // SUBSYTEM_EXCEPTION.
            if (ConfigurationManager.AppSettings["BaseAddress"] != null)
            {
                baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            }
            try
            {
                // AccountInfo is recorded under the ValdaTro.Demographics event code, and below it
                // uses the DemographicsUri setting, so both operations reach the same endpoint.
                InitializeProviderEvent(marsEvent, "Demographics");
                EventServiceHelper.MakeLogEntry("Sending AccountInfo Request to ValdaTro", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, accountInfoRequest, Severity.Low);

                // The start time is reset after the request log entry, so the recorded duration
                // runs from here to UpdateProviderEvent.
                providerEvent.StartDateTime = DateTime.Now;
                int timeOut;
                // A new HttpClient is made per call. The timeout is read in milliseconds from the
                // TimeOut setting: "30000" gives 30 seconds, and a missing or non-numeric value
                // gives 60000 ms. Zero or a negative value other than -1 makes the Timeout setter
                // throw, which ends as SUBSYTEM_EXCEPTION; -1 means no timeout.
                var client = new HttpClient
                {
                    Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeOut))
                        ? TimeSpan.FromMilliseconds(timeOut)
                        : TimeSpan.FromMilliseconds(60000)
                };

                // The AppToken header is taken from configuration on every request and sent with
                // each call made by this client.
                client.DefaultRequestHeaders.Add("AppToken", ConfigurationManager.AppSettings["AppToken"]);
                // The relative endpoint path from configuration is resolved against this base
                // address by HttpClient.
                client.BaseAddress = new Uri(baseAddress);
                // The query values are URL-encoded, so '&', '=' or '#' in them stay part of the value.
                string param = @"?AccountNumber=" + Uri.EscapeDataString(accountInfoRequest.
                    AccountNumber) + @"&ClientID=" + Uri.EscapeDataString(accountInfoRequest.ClientID);
                // .Result blocks the calling thread until the reply arrives. A timeout surfaces as
                // an AggregateException wrapping TaskCanceledException, which the first catch
                // turns into TIMEOUT.
                var response = client.GetAsync(ConfigurationManager.
                   AppSettings["DemographicsUri"] + param).Result;
                // The body is read as an untyped object, and its ToString text is what
                // JavaScriptSerializer later parses. A media type no formatter understands throws
                // here and ends as SUBSYTEM_EXCEPTION.
                dynamic responseBody = response.Content.ReadAsAsync<Object>().Result;
                // Any 2xx code counts as success at this level; the reply's own Error field still
                // decides the MARS status later.
                if (response.IsSuccessStatusCode)
                {
                    // Malformed JSON or fields that do not fit AccountInfoResponse make
                    // Deserialize throw, giving SUBSYTEM_EXCEPTION with a null result.
                    result = serializer.Deserialize<AccountInfoResponse>(responseBody.ToString());
                }
                else
                {
                    if (responseBody != null)
                    {
                        // Only the ErrorResponse Message is kept. The HTTP status code is not
                        // carried onto the result, and the fixed ErrorCode "0" maps to
                        // SUBSYTEM_EXCEPTION in GetMarsStatusFromValdaTroResponse.
                        errorRes = serializer.Deserialize<ErrorResponse>(responseBody.ToString());
                        AccountInfoResponse valdaTroresult = new AccountInfoResponse();
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.ErrorMessage = errorRes.Message;
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                    else
                    {
                        AccountInfoResponse valdaTroresult = new AccountInfoResponse();
                        valdaTroresult.ErrorCode = "0";
                        // With no body, the HTTP reason phrase becomes the error text; a 404 reply
                        // would give "Not Found".
                        valdaTroresult.ErrorMessage = response.ReasonPhrase;
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }

                }
                // BatchEnd is recorded for every completed exchange, non-2xx replies included,
                // because those are represented in the result rather than as exceptions.
                UpdateProviderEvent(Mode.BatchEnd);
                EventServiceHelper.MakeLogEntry("Received AccountInfo from ValdaTro", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, result, Severity.Low);
                // SUCCESS here means only that an HTTP reply was obtained and turned into an
                // object; the provider's verdict is in result.Error.
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(),true);
            }
            catch (AggregateException tEx) when (tEx.InnerException is TaskCanceledException)
            {
                // This catch only takes cancellation wrapped in AggregateException, as produced by
                // .Result; other failures go to the next catch.
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        tEx, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            catch (Exception ex)
            {
                // Any other failure while building the request, sending it, reading the body or
                // deserializing it ends here. The result stays null and the status is
                // SUBSYTEM_EXCEPTION.
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.
                 SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            // The caller must check serviceCallStatus before using this value, since the catches
            // set failure statuses regardless of what result holds.
            return result;

        }

        #endregion

        #region CancelPoints

        /// <summary>
        /// This method validates CancelPoints search.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>        
        /// <returns>
        ///  CancelPointsSearch.
        /// </returns>
        private CancelPointsSearchResult CancelPoints(CancelPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            // Reached only through the ImplementationDataObject entry point. It follows the same
            // validate, build and process order as AccountInfo. The initialized result stays empty
            // because CancelPoints has no identity to echo.
            CancelPointsSearchResult cancelPointsResponse = null;
            try
            {
                // Set before validation so the missing-account log entry and the provider event
                // refer to this request.
                marsEvent = iEvent;
                cancelPointsResponse = InitializeCancelPointsResponse();
                ServiceStatus serviceCallStatus = ValidateCancelPointsRequest(searchOptions);
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    CancelPointsRequest cancelPointsRequest = BuildCancelPointsRequest(searchOptions, appData);
                    // Replaces the initialized result with the one built from the provider reply.
                    cancelPointsResponse = ProcessCancelPointsResponse(cancelPointsRequest);
                }
                else
                {
                    // Validation failed: only the PARTICIPANT_ERROR status is returned, with no
                    // transaction information.
                    cancelPointsResponse.status = serviceCallStatus;
                }
            }
            catch
            {
                throw;
            }

            return cancelPointsResponse;
        }

        /// <summary>
        /// This method is used to initialize CancelPoints response.
        /// </summary>
        /// <returns>
        /// CancelPoints SearchResult
        /// </returns>
        private CancelPointsSearchResult InitializeCancelPointsResponse()
        {
            CancelPointsSearchResult cancelPointsResponse = null;
            try
            {
                // A bare result with no transaction information; its status is filled by the
                // caller.
                cancelPointsResponse = new CancelPointsSearchResult();

            }
            catch
            {
                throw;
            }

            return cancelPointsResponse;

        }

        /// <summary>
        /// This method is used to build the CancelPoints request.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Account Info Request
        /// </returns>
        private CancelPointsRequest BuildCancelPointsRequest(CancelPointsSearchOptions searchOptions, ApplicationData appData)
        {
            CancelPointsRequest cancelPointsRequest;
            try
            {
                // Every section of the options is treated as optional here. Missing sections leave
                // request fields at their defaults, and they are serialized that way.
                cancelPointsRequest = new CancelPointsRequest();
                if (searchOptions != null)
                {
                    if (searchOptions.participantIdentity != null)
                    {
                        // The conditional copies the value, null included; validation has already
                        // required a non-blank identifier.
                        cancelPointsRequest.AccountNumber = searchOptions.participantIdentity.accountIdentifier != null ? searchOptions.participantIdentity.accountIdentifier : null;
                        // ClientID is set only inside this branch, and validation has already
                        // thrown for a null identity, so in this flow the branch always runs.
                        cancelPointsRequest.ClientID = appData.GetAttributeValueByCd("ClientIdentifier") != null ? appData.GetAttributeValueByCd("ClientIdentifier") : string.Empty;
                    }
                    // Without cancelDetails, the request goes out with only account and client
                    // set.
                    if (searchOptions.cancelDetails != null)
                    {
                        if (searchOptions.cancelDetails.cancelOrderInformation != null)
                        {
                            // long.Parse throws on non-numeric or out-of-range order ids. The
                            // exception reaches the CancelPoints wrapper and becomes
                            // PROCESS_FAILURE. An empty id is sent as order 0.
                            cancelPointsRequest.OrderNumber = !string.IsNullOrEmpty(searchOptions.cancelDetails.cancelOrderInformation.currentOrderId) ? long.Parse(searchOptions.cancelDetails.cancelOrderInformation.currentOrderId) : 0;
                        }
                        // Without cancelInformation, the amount stays 0 and the invoice and
                        // transaction fields stay unset.
                        if (searchOptions.cancelDetails.cancelInformation != null)
                        {
                            // The invoice number, supplemental cash amount and original
                            // transaction number are copied as given, nulls included.
                            cancelPointsRequest.InvoiceNumber = searchOptions.cancelDetails.cancelInformation.invoiceId != null ? searchOptions.cancelDetails.cancelInformation.invoiceId : null;
                            cancelPointsRequest.SupplementalCashAmount = searchOptions.cancelDetails.cancelInformation.supplementalCashAmount != null ? searchOptions.cancelDetails.cancelInformation.supplementalCashAmount : null;
                            // A missing point amount is sent as 0 points. Present values go
                            // through Convert.ToInt32, which applies its own rounding and overflow
                            // rules.
                            cancelPointsRequest.PointCancelAmount = searchOptions.cancelDetails.cancelInformation.pointAmount.HasValue ? Convert.ToInt32(searchOptions.cancelDetails.cancelInformation.pointAmount) : 0;
                            cancelPointsRequest.OriginalTransactionNumber = searchOptions.cancelDetails.cancelInformation.originalTransactionReferenceCode != null ? searchOptions.cancelDetails.cancelInformation.originalTransactionReferenceCode : null;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }

            return cancelPointsRequest;
        }

        /// <summary>
        /// This method validates the CancelPoints request
        /// </summary>
        /// <param name="participantIdentity">This parameter is used to take the input
        /// for the participantIdentity</param>
        /// <returns>
        /// Service status
        /// </returns>
        private ServiceStatus ValidateCancelPointsRequest(CancelPointsSearchOptions searchOptions)
        {
            ServiceStatus status = null;
            try
            {
                // Only the account identifier is checked. A null searchOptions or
                // participantIdentity throws NullReferenceException, which becomes PROCESS_FAILURE
                // in the entry point. Unlike RedeemPoints, order id, invoice and amount are not
                // validated here.
                if (!string.IsNullOrWhiteSpace(
                  searchOptions.participantIdentity.accountIdentifier))
                {
                    status = PopulateStatus(ErrorFields.
                     SUCCESS, null, true);
                }
                else
                {
                    // PARTICIPANT_ERROR stops the operation before any request is built or sent.
                    status = PopulateStatus(ErrorFields.PARTICIPANT_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "CancelPoints - Missing AccountIdentifier(s)", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing AccountIdentifier(s)", Severity.Critical);
                }

            }
            catch
            {
                throw;
            }

            return status;
        }

        /// <summary>
        /// This method is used to process the CancelPoints response.
        /// </summary>
        /// <param name="cancelPointsRequest">This parameter is used to take the input
        /// for the cancelPointsRequest</param>
        /// <returns>
        /// cancelPoints Response
        /// </returns>
        private CancelPointsSearchResult ProcessCancelPointsResponse(CancelPointsRequest cancelPointsRequest)
        {

            ServiceStatus svcCallStatus;
            CancelPointsResponse valdaTroResponse;
            // A new result per call; the one CancelPoints initialized is discarded on this path.
            CancelPointsSearchResult cancelPointsResponse = new CancelPointsSearchResult();
            try
            {
                // The out status separates transport outcomes from the provider's verdict, which
                // is read from valdaTroResponse.Error.
                valdaTroResponse = InvokeValdaTroForCancelPoints(cancelPointsRequest, out svcCallStatus);
                if (svcCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (valdaTroResponse != null)
                    {
                        if (valdaTroResponse.Error)
                        {
                            // On an error reply, the provider code picks the MARS status and the
                            // provider message becomes the detail.
                            cancelPointsResponse.status = GetMarsStatusFromValdaTroResponse(valdaTroResponse.ErrorCode.ToString(), valdaTroResponse.ErrorMessage);
                        }
                        else
                        {
                            cancelPointsResponse.transactionInformation = new TransactionInformation();
                            // Only the provider's TransactionNumber is mapped, as
                            // transactionReferenceCode; when absent, it becomes an empty string.
                            cancelPointsResponse.transactionInformation.transactionReferenceCode = valdaTroResponse.TransactionNumber ?? string.Empty;
                            cancelPointsResponse.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
                        }

                    }
                }
                else
                {
                    // TIMEOUT or SUBSYTEM_EXCEPTION from the invoke step is returned unchanged,
                    // with no transaction information.
                    cancelPointsResponse.status = svcCallStatus;
                }
            }
            catch
            {
                throw;
            }

            return cancelPointsResponse;
        }

        /// <summary>
        ///   This method validates CancelPoints service call.
        /// </summary>
        ///
        /// This parameter is used to take the input
        /// for the svcRequest</param>
        /// <returns>
        ///	 ValdaTrovice Request.
        /// </returns>
        private CancelPointsResponse InvokeValdaTroForCancelPoints(CancelPointsRequest cancelPointsRequest, out ServiceStatus serviceCallStatus)
        {
            // POST counterpart of InvokeValdaTroForAccountInfo. Configuration, timeout, header,
            // error-reply handling and exception handling are the same; the request is sent as a
            // JSON body to the CancelPointsUri setting.
            CancelPointsResponse result = null;
            serviceCallStatus = new ServiceStatus();
            ErrorResponse errorRes;
            string baseAddress = string.Empty;
            if (ConfigurationManager.AppSettings["BaseAddress"] != null)
            {
                baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            }
            try
            {
                // The event code ValdaTro.CancelPoints is used to look up the service id for this
                // provider call.
                InitializeProviderEvent(marsEvent, "CancelPoints");
                EventServiceHelper.MakeLogEntry("Sending CancelPoints request to ValdaTro", providerEvent,
                AppDomain.CurrentDomain.FriendlyName, cancelPointsRequest, Severity.Low);
                // The start time is reset after the request is logged, so the duration covers
                // client setup, the POST and reading the reply.
                providerEvent.StartDateTime = DateTime.Now;
                int timeOut;
                var client = new HttpClient
                {
                    Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeOut))
                ? TimeSpan.FromMilliseconds(timeOut)
                : TimeSpan.FromMilliseconds(60000)
                };

                client.DefaultRequestHeaders.Add("AppToken", ConfigurationManager.AppSettings["AppToken"]);
                // An empty or malformed BaseAddress throws UriFormatException here, which ends as
                // SUBSYTEM_EXCEPTION.
                client.BaseAddress = new Uri(baseAddress);

                // The request object is serialized with JavaScriptSerializer and posted as UTF-8
                // JSON.
                var jsonData = serializer.Serialize(cancelPointsRequest);
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                // The relative CancelPointsUri is resolved against BaseAddress. If the setting is
                // missing, null is passed and the POST goes to the base address itself. .Result
                // blocks until the reply or the timeout.
                var response = client.PostAsync(ConfigurationManager.AppSettings["CancelPointsUri"], content).Result;
                // An empty body reads as null, which selects the ReasonPhrase branch on a non-2xx
                // reply.
                dynamic responseBody = response.Content.ReadAsAsync<Object>().Result;
                if (response.IsSuccessStatusCode)
                {
                    // The reply text is mapped onto CancelPointsResponse; fields missing from the
                    // JSON keep their defaults.
                    result = serializer.Deserialize<CancelPointsResponse>(responseBody.ToString());

                }
                else
                {
                    if (responseBody != null)
                    {

                        errorRes = serializer.Deserialize<ErrorResponse>(responseBody.ToString());
                        CancelPointsResponse valdaTroresult = new CancelPointsResponse();
                        valdaTroresult.ErrorMessage = errorRes.Message;
                        // ErrorCode "0" ties non-2xx replies to SUBSYTEM_EXCEPTION in the mapping
                        // step.
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                    else
                    {
                        CancelPointsResponse valdaTroresult = new CancelPointsResponse();
                        valdaTroresult.ErrorMessage = response.ReasonPhrase;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                }
                // BatchEnd marks a completed exchange, whatever HTTP status came back.
                UpdateProviderEvent(Mode.BatchEnd);
                EventServiceHelper.MakeLogEntry("CancelPoints Response from ValdaTro", providerEvent,
                                        AppDomain.CurrentDomain.FriendlyName, result, Severity.Low);
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);

            }
            catch (AggregateException tEx) when (tEx.InnerException is TaskCanceledException)
            {
                // Timeouts are recorded as BatchError on the provider event before the TIMEOUT
                // status is set.
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        tEx, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            catch (Exception ex)
            {
                // Any other exception, including serialization or URI errors, is recorded as
                // BatchError and reported as SUBSYTEM_EXCEPTION.
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.
                 SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return result;

        }

        #endregion

        #region Demographics

        /// <summary>
        /// This method validates Demographics search.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>        
        /// <returns>
        ///  DemographicsSearch.
        /// </returns>
        public DemographicsSearchResult Demographics(
          ParticipantIdentity participantIdentity, ApplicationData appData,
            IEvent iEvent)
        {
            // Public overload with the same flow as AccountInfo. The two send identical requests
            // and differ only in which fields of the reply they map.
            DemographicsSearchResult demographicsResponse = null;
            try
            {
                // Stored first so validation logging and the provider event belong to this
                // request.
                marsEvent = iEvent;
                demographicsResponse = InitializeDemographicsResponse(participantIdentity);
                ServiceStatus serviceCallStatus = ValidateDemographicsRequest(participantIdentity);
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    DemographicsRequest demographicsRequest = BuildDemographicsRequest(
                        participantIdentity, appData);
                    demographicsResponse = ProcessDemographicsResponse(demographicsRequest);
                }
                else
                {
                    // Validation failed; the echoed identity and the PARTICIPANT_ERROR status go
                    // back without a provider call.
                    demographicsResponse.status = serviceCallStatus;
                }
            }
            catch
            {
                throw;
            }

            return demographicsResponse;
        }

        /// <summary>
        /// This method is used to initialize Demographics response.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Account Info SearchResult
        /// </returns>
        private DemographicsSearchResult InitializeDemographicsResponse(ParticipantIdentity participantIdentity)
        {
            DemographicsSearchResult demographicsResponse = null;
            try
            {
                // The participant object always exists on the initialized result, with the
                // caller's identity attached when one was given.
                demographicsResponse = new DemographicsSearchResult();
                demographicsResponse.participant = new Participant();
                if (participantIdentity != null)
                {
                    demographicsResponse.participant.participantIdentity = participantIdentity;
                }

            }
            catch
            {
                throw;
            }

            return demographicsResponse;
        }

        /// <summary>
        /// This method validates the Demographics request
        /// </summary>
        /// <param name="participantIdentity">This parameter is used to take the input
        /// for the participantIdentity</param>
        /// <returns>
        /// Service status
        /// </returns>
        private ServiceStatus ValidateDemographicsRequest(ParticipantIdentity participantIdentity)
        {
            ServiceStatus status = null;
            try
            {
                // A null identity throws here and becomes PROCESS_FAILURE in the entry point;
                // blank or whitespace identifiers give PARTICIPANT_ERROR.
                if (!string.IsNullOrWhiteSpace(
                  participantIdentity.accountIdentifier))
                {
                    status = PopulateStatus(ErrorFields.SUCCESS, null, true);
                }
                else
                {
                    status = PopulateStatus(ErrorFields.PARTICIPANT_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "Demographics - Missing AccountIdentifier(s)", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing AccountIdentifier(s)", Severity.Critical);
                }
            }
            catch
            {
                throw;
            }

            return status;
        }

        /// <summary>
        /// This method is used to build the Demographics request.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Demographics Request
        /// </returns>
        private DemographicsRequest BuildDemographicsRequest(
            ParticipantIdentity participantIdentity, ApplicationData appData)
        {
            DemographicsRequest demographicsRequest = null;
            try
            {
                demographicsRequest = new DemographicsRequest();
                // The identity was already dereferenced by validation, so the empty-string branch
                // is not taken in this flow.
                demographicsRequest.AccountNumber = participantIdentity != null ? participantIdentity.accountIdentifier : string.Empty;
                // A missing ClientIdentifier attribute becomes an empty ClientID, sent as an empty
                // query value.
                demographicsRequest.ClientID = appData.
                 GetAttributeValueByCd(
                 "ClientIdentifier") != null ? appData.
                 GetAttributeValueByCd(
                 "ClientIdentifier") : string.Empty;
            }
            catch (Exception)
            {

                throw;
            }

            return demographicsRequest;
        }

        /// <summary>
        /// This method is used to process the Demographics response.
        /// </summary>
        /// <param name="valdaTroGetDemographicsRequest">This parameter is used to take the input
        /// for the valdaTroGetDemographicsRequest</param>
        /// <returns>
        /// Demographics Response
        /// </returns>
        private DemographicsSearchResult ProcessDemographicsResponse(DemographicsRequest valdaTroDemographicsRequest)
        {

            ServiceStatus svcCallStatus;
            DemographicsResponse valdaTroResponse;
            // Maps the same Account and Participant sections as AccountInfo but leaves out the
            // point balance.
            DemographicsSearchResult demographicsResponse = new DemographicsSearchResult();
            try
            {
                valdaTroResponse = InvokeValdaTroForDemographics(valdaTroDemographicsRequest, out svcCallStatus);
                if (svcCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (valdaTroResponse != null)
                    {
                        if (valdaTroResponse.Error)
                        {
                            demographicsResponse.status = GetMarsStatusFromValdaTroResponse(valdaTroResponse.ErrorCode.ToString(), valdaTroResponse.ErrorMessage);
                        }
                        else
                        {
                            // The nested objects are created even when the provider omits Account
                            // or Participant, so consumers see empty containers rather than nulls.
                            demographicsResponse.participant = new Participant();
                            demographicsResponse.participant.participantIdentity = new ParticipantIdentity();
                            if (valdaTroResponse.Account != null)
                            {
                                // Copied without a fallback, so a missing account number stays
                                // null, whereas AccountInfo substitutes an empty string.
                                demographicsResponse.participant.participantIdentity.accountIdentifier = valdaTroResponse.Account.AccountNumber;
                            }
                            demographicsResponse.participant.contactInformation = new IndividualInformation();
                            demographicsResponse.participant.contactInformation.contactInformation =
                              new ParticipantDemographics();
                            demographicsResponse.participant.contactInformation.contactInformation.contactName =
                            new ContactName();
                            if (valdaTroResponse.Participant != null)
                            {
                                demographicsResponse.participant.contactInformation.contactInformation.contactName.firstName = valdaTroResponse.Participant.FirstName ?? string.Empty;
                                demographicsResponse.participant.contactInformation.contactInformation.contactName.lastName = valdaTroResponse.Participant.LastName ?? string.Empty;
                                demographicsResponse.participant.contactInformation.contactInformation.contactName.middleName = valdaTroResponse.Participant.MiddleInitial ?? string.Empty;

                                demographicsResponse.participant.contactInformation.contactInformation.
                                 addresses = new Collection<Address>();
                                // The email address is also copied as is, null included.
                                demographicsResponse.
                                  participant.contactInformation.contactInformation.emailAddress = valdaTroResponse.Participant.EmailAddress;
                                demographicsResponse.participant.contactInformation.contactInformation.contactNumbers =
                                     new Collection<ContactNumber>();
                                ContactNumber number = new ContactNumber();
                                // Only the day phone is mapped, tagged HOME like in AccountInfo.
                                number.phoneNumber = valdaTroResponse.Participant.DayPhoneNumber.ToString() ?? String.Empty;
                                number.phoneType = PhoneType.HOME;
                                demographicsResponse.participant.contactInformation.contactInformation.
                                contactNumbers.
                                Add(number);
                                demographicsResponse.participant.contactInformation.contactInformation.
                                 addresses = new Collection<Address>();
                                Address address = new Address();
                                // Each address part falls back to an empty string; PostalClientID
                                // fills postalCode.
                                address.addressLine1 = valdaTroResponse.Participant.AddressLine1 ?? string.Empty;
                                address.addressLine2 = valdaTroResponse.Participant.AddressLine2 ?? string.Empty;
                                address.city = valdaTroResponse.Participant.City ?? string.Empty;
                                address.countryCode = valdaTroResponse.Participant.CountryCode ?? string.Empty;
                                address.postalCode = valdaTroResponse.Participant.PostalClientID ?? string.Empty;
                                address.stateProvince = valdaTroResponse.Participant.StateProvince ?? string.Empty;
                                demographicsResponse.
                                   participant.contactInformation.contactInformation.addresses.
                                   Add(address);
                            }
                            demographicsResponse.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(),true);
                        }
                    }
                }
                else
                {
                    demographicsResponse.status = svcCallStatus;
                }
            }
            catch
            {
                throw;
            }

            return demographicsResponse;
        }

        /// <summary>
        ///   This method validates Demographics service call.
        /// </summary>
        /// This parameter is used to take the input
        /// for the svcRequest</param>
        /// <returns>
        ///	 ValdaTrovice Request.
        /// </returns>
        private DemographicsResponse InvokeValdaTroForDemographics(DemographicsRequest getDemographicsRequest, out ServiceStatus serviceCallStatus)
        {
            // An identical GET to the AccountInfo call, with the same event code and the
            // DemographicsUri setting; only the response type differs.
            DemographicsResponse result = null;
            serviceCallStatus = new ServiceStatus();
            ErrorResponse errorRes;
            string baseAddress = string.Empty;
            if (ConfigurationManager.AppSettings["BaseAddress"] != null)
            {
                baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            }
            try
            {
                // The child event is created under ValdaTro.Demographics and logged before the
                // request is sent.
                InitializeProviderEvent(marsEvent, "Demographics");
                EventServiceHelper.MakeLogEntry("Sending Demographics Request to ValdaTro", providerEvent,
                        AppDomain.CurrentDomain.FriendlyName, getDemographicsRequest, Severity.Low);

                providerEvent.StartDateTime = DateTime.Now;
                int timeOut;
                // The TimeOut setting works as in the AccountInfo call, with 60000 ms when the
                // setting is missing or not an integer.
                var client = new HttpClient
                {
                    Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeOut))
                        ? TimeSpan.FromMilliseconds(timeOut)
                        : TimeSpan.FromMilliseconds(60000)
                };

                client.DefaultRequestHeaders.Add("AppToken", ConfigurationManager.AppSettings["AppToken"]);
                client.BaseAddress = new Uri(baseAddress);
                // Both values are escaped with Uri.EscapeDataString; an account "12 34" is sent as
                // "12%2034". EscapeDataString throws on null, which validation and the empty
                // ClientID fallback rule out.
                string param = @"?AccountNumber=" + Uri.EscapeDataString(getDemographicsRequest.
                    AccountNumber) + @"&ClientID=" + Uri.EscapeDataString(getDemographicsRequest.ClientID);
                var response = client.GetAsync(ConfigurationManager.
                   AppSettings["DemographicsUri"] + param).Result;
                // The untyped body's ToString text feeds JavaScriptSerializer below, for both
                // success and error replies.
                dynamic responseBody = response.Content.ReadAsAsync<Object>().Result;
                if (response.IsSuccessStatusCode)
                {

                    result = serializer.Deserialize<DemographicsResponse>(responseBody.ToString());
                }
                else
                {
                    if (responseBody != null)
                    {
                        errorRes = serializer.Deserialize<ErrorResponse>(responseBody.ToString());
                        DemographicsResponse valdaTroresult = new DemographicsResponse();
                        valdaTroresult.ErrorMessage = errorRes.Message;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                    else
                    {
                        DemographicsResponse valdaTroresult = new DemographicsResponse();
                        valdaTroresult.ErrorMessage = response.ReasonPhrase;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                }
                // The exchange completed, so the provider event is closed as BatchEnd even when
                // the reply was an error.
                UpdateProviderEvent(Mode.BatchEnd);
                EventServiceHelper.MakeLogEntry("Received DemographicsResponse from ValdaTro", providerEvent,
                                        AppDomain.CurrentDomain.FriendlyName, result, Severity.Low);
                serviceCallStatus = PopulateStatus(ErrorFields.
                  SUCCESS, new Dictionary<string,string>(), true);
            }
            catch (AggregateException tEx) when (tEx.InnerException is TaskCanceledException)
            {
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.
                  TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        tEx, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.
                  SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return result;

        }

        #endregion

        #region PointBalance

        /// <summary>
        /// This method validates PointBalance search.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>        
        /// <returns>
        ///  DemographicsSearch.
        /// </returns>
        public PointBalanceSearchResult PointBalance(
          ParticipantIdentity participantIdentity, ApplicationData appData,
            IEvent iEvent)
        {
            // Public overload with the same flow as AccountInfo; on success the result carries the
            // balance, its dollar value and the account number from the reply.
            PointBalanceSearchResult pointsBalanceResponse = null;
            try
            {
                marsEvent = iEvent;
                // The echoed identity is returned only if validation fails.
                pointsBalanceResponse = InitializePointBalanceResponse(participantIdentity);
                ServiceStatus serviceCallStatus = ValidatePointBalanceRequest(participantIdentity);
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    PointBalanceRequest pointBalanceRequest = BuildPointBalanceRequest(
                        participantIdentity, appData);
                    pointsBalanceResponse = ProcessPointBalanceResponse(pointBalanceRequest);
                }
                else
                {
                    pointsBalanceResponse.status = serviceCallStatus;
                }
            }
            catch
            {
                throw;
            }

            return pointsBalanceResponse;
        }


        /// <summary>
        /// This method is used to build the PointBalance request.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Account Info Request
        /// </returns>
        private PointBalanceRequest BuildPointBalanceRequest(
            ParticipantIdentity participantIdentity, ApplicationData appData)
        {
            PointBalanceRequest pointBalanceRequest = null;
            try
            {
                // The request carries only the account number and ClientID; both become query
                // parameters.
                pointBalanceRequest = new PointBalanceRequest();
                pointBalanceRequest.AccountNumber = participantIdentity != null ? participantIdentity.accountIdentifier : string.Empty;
                pointBalanceRequest.ClientID = appData.
                 GetAttributeValueByCd(
                 "ClientIdentifier") != null ? appData.
                 GetAttributeValueByCd(
                 "ClientIdentifier") : string.Empty;
            }
            catch
            {
                throw;
            }

            return pointBalanceRequest;
        }

        /// <summary>
        /// This method is used to initialize CancelPoints response.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// CancelPoints SearchResult
        /// </returns>
        private PointBalanceSearchResult InitializePointBalanceResponse(ParticipantIdentity participantIdentity)
        {
            PointBalanceSearchResult pointsBalanceResponse = null;
            try
            {
                // participant is always present on this initial result, so callers can read it
                // after a validation failure.
                pointsBalanceResponse = new PointBalanceSearchResult();
                pointsBalanceResponse.participant = new Participant();
                if (participantIdentity != null)
                {
                    pointsBalanceResponse.participant.participantIdentity = participantIdentity;
                }

            }
            catch
            {
                throw;
            }

            return pointsBalanceResponse;

        }

        /// <summary>
        /// This method validates the PointBalance request
        /// </summary>
        /// <param name="participantIdentity">This parameter is used to take the input
        /// for the participantIdentity</param>
        /// <returns>
        /// Service status
        /// </returns>
        private ServiceStatus ValidatePointBalanceRequest(ParticipantIdentity participantIdentity)
        {
            ServiceStatus status = null;
            try
            {
                // A null identity throws NullReferenceException, which becomes PROCESS_FAILURE in
                // the entry point; blank identifiers give PARTICIPANT_ERROR.
                if (!string.IsNullOrWhiteSpace(
                  participantIdentity.accountIdentifier))
                {
                    status = PopulateStatus(ErrorFields.SUCCESS, null, true);
                }
                else
                {
                    status = PopulateStatus(ErrorFields.PARTICIPANT_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "PointBalance - Missing AccountIdentifier(s)", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing AccountIdentifier(s)", Severity.Critical);
                }
            }
            catch
            {
                throw;
            }
            return status;
        }
        /// <summary>
        /// This method is used to process the PointBalance response.
        /// </summary>
        /// <param name="pointBalanceRequest">This parameter is used to take the input
        /// for the pointBalanceRequest</param>
        /// <returns>
        /// PointBalance Response
        /// </returns>
        private PointBalanceSearchResult ProcessPointBalanceResponse(PointBalanceRequest valdaTroPointBalanceRequest)
        {

            ServiceStatus svcCallStatus = null;
            PointBalanceResponse valdaTroPointBalanceResponse;
            // A fresh result replaces the initialized one on this path; its participant is created
            // only when the provider reply has no error.
            PointBalanceSearchResult pointBalanceResponse = new PointBalanceSearchResult();
            try
            {
              
                valdaTroPointBalanceResponse = InvokeValdaTroForPointBalance(valdaTroPointBalanceRequest, out svcCallStatus);
                if (svcCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (valdaTroPointBalanceResponse != null)
                    {
                        if (valdaTroPointBalanceResponse.Error)
                        {
                            // An error reply leaves participant null and carries only the mapped
                            // status and the provider message.
                            pointBalanceResponse.status = GetMarsStatusFromValdaTroResponse(valdaTroPointBalanceResponse.ErrorCode.ToString(), valdaTroPointBalanceResponse.ErrorMessage);
                        }
                        else
                        {
                            pointBalanceResponse.participant = new Participant();
                            pointBalanceResponse.participant.pointBalance = new ParticipantPointBalance();
                            if (valdaTroPointBalanceResponse.Account != null)
                            {
                                // Both values come from the nested Account section via ToString,
                                // and PointDollarValue goes into pointCurrency. Without an Account
                                // section, the balance object stays empty.
                                pointBalanceResponse.participant.pointBalance.pointBalance = valdaTroPointBalanceResponse.Account.PointBalance.ToString() ?? string.Empty;
                                pointBalanceResponse.participant.pointBalance.pointCurrency = valdaTroPointBalanceResponse.Account.PointDollarValue.ToString() ?? string.Empty;
                            }
                            pointBalanceResponse.participant.participantIdentity = new ParticipantIdentity();
                            // The account identifier comes from the reply's top-level
                            // AccountNumber, not from Account.AccountNumber as in AccountInfo.
                            pointBalanceResponse.participant.participantIdentity.accountIdentifier = valdaTroPointBalanceResponse.AccountNumber ?? string.Empty;
                            pointBalanceResponse.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
                        }
                    }
                }
                else
                {
                    pointBalanceResponse.status = svcCallStatus;
                }
            }
            catch
            {
                throw;
            }
            return pointBalanceResponse;
        }

        /// <summary>
        ///   This method validates CancelPoints service call.
        /// </summary>
        ///
        /// This parameter is used to take the input
        /// for the svcRequest</param>
        /// <returns>
        ///	 ValdaTrovice Request.
        /// </returns>
        private PointBalanceResponse InvokeValdaTroForPointBalance(PointBalanceRequest valdaTroPointBalanceRequest, out ServiceStatus serviceCallStatus)
        {
            // GET to the PointBalanceUri setting with the same escaped query as AccountInfo, under
            // event code ValdaTro.PointBalance; errors and timeouts are handled the same way.
            PointBalanceResponse result = null;
            serviceCallStatus = new ServiceStatus();
            ErrorResponse errorRes;
            string baseAddress = string.Empty;
            if (ConfigurationManager.AppSettings["BaseAddress"] != null)
            {
                baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            }
            try
            {
                InitializeProviderEvent(marsEvent, "PointBalance");
                EventServiceHelper.MakeLogEntry("Sending PointBalance request to ValdaTro", providerEvent,
                AppDomain.CurrentDomain.FriendlyName, valdaTroPointBalanceRequest, Severity.Low);
                providerEvent.StartDateTime = DateTime.Now;
                int timeOut;
                var client = new HttpClient
                {
                    Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeOut))
                        ? TimeSpan.FromMilliseconds(timeOut)
                        : TimeSpan.FromMilliseconds(60000)
                };

                client.DefaultRequestHeaders.Add("AppToken", ConfigurationManager.AppSettings["AppToken"]);
                client.BaseAddress = new Uri(baseAddress);
                string param = @"?AccountNumber=" + Uri.EscapeDataString(valdaTroPointBalanceRequest.
                    AccountNumber) + @"&ClientID=" + Uri.EscapeDataString(valdaTroPointBalanceRequest.ClientID);

                // If the PointBalanceUri setting is missing, the query alone is resolved against
                // BaseAddress.
                var response = client.GetAsync(ConfigurationManager.
                   AppSettings["PointBalanceUri"] + param).Result;
                dynamic responseBody = response.Content.ReadAsAsync<Object>().Result;
                if (response.IsSuccessStatusCode)
                {
                    // The reply text must fit PointBalanceResponse; a mismatch throws and ends as
                    // SUBSYTEM_EXCEPTION.
                    result = serializer.Deserialize<PointBalanceResponse>(responseBody.ToString());
                }
                else
                {
                    if (responseBody != null)
                    {
                        errorRes = serializer.Deserialize<ErrorResponse>(responseBody.ToString());
                        PointBalanceResponse valdaTroresult = new PointBalanceResponse();
                        valdaTroresult.ErrorMessage = errorRes.Message;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                    else
                    {
                        PointBalanceResponse valdaTroresult = new PointBalanceResponse();
                        valdaTroresult.ErrorMessage = response.ReasonPhrase;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                }
                UpdateProviderEvent(Mode.BatchEnd);
                EventServiceHelper.MakeLogEntry("PointBalance Response from ValdaTro", providerEvent,
                                        AppDomain.CurrentDomain.FriendlyName, result, Severity.Low);
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
            }

            catch (AggregateException tEx) when (tEx.InnerException is TaskCanceledException)
            {
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        tEx, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return result;

        }

        #endregion

        #region RedeemPoints

        /// <summary>
        /// This method validates RedeemPoints search.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>        
        /// <returns>
        ///  DemographicsSearch.
        /// </returns>
        public RedeemPointsSearchResult RedeemPoints(
          RedeemPointsSearchOptions searchOptions, ApplicationData appData,
            IEvent iEvent)
        {
            // Public overload that, unlike the other operations, answers non-numeric input itself.
            // A FormatException whose message matches the text below becomes DATA_VALIDATION_ERROR
            // instead of reaching the entry point.
            RedeemPointsSearchResult redeemPointsResponse = null;
            ServiceStatus serviceCallStatus;
            try
            {
                marsEvent = iEvent;
                // Created before validation and request building, so the catch below has a result
                // to attach its status to.
                redeemPointsResponse = InitializeRedeemPointsResponse();
                // All four required inputs are checked before anything is converted or sent.
                serviceCallStatus = ValidateRedeemPointsRequest(searchOptions);
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    RedeemPointsRequest redeemPointsRequest = BuildRedeemPointsRequest(
                        searchOptions, appData, iEvent);
                    // Replaces the initialized result with the one built from the provider reply.
                    redeemPointsResponse = ProcessRedeemPointsResponse(redeemPointsRequest, searchOptions, appData);
                }
                else
                {
                    redeemPointsResponse.status = serviceCallStatus;
                }
            }
            catch (Exception exception)
            {
                // The match is on message text, not on exception type. Convert.ToInt64 on an order
                // id such as "12A" raises a FormatException with this message. An id beyond Int64
                // range raises OverflowException instead and is rethrown.
                if (exception.Message!=null && exception.Message.Trim().ToLower().Contains("input string was not in a correct format"))
                {
                    // With null parameters the DATA_VALIDATION_ERROR detail stays as written, and
                    // a second detail line states the input problem.
                    serviceCallStatus = PopulateStatus(ErrorFields.DATA_VALIDATION_ERROR, null, true);
                    serviceCallStatus.DetailedMessage.Add("ErrorDescription: Invalid Input Type Received");
                    EventServiceHelper.MakeLogEntry(
                   "RedeemPoints - Invalid Input", providerEvent,
                   exception, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
                    redeemPointsResponse.status = serviceCallStatus;
                    // Returns the initialized result, which carries only this status and no
                    // transaction information.
                    return redeemPointsResponse;
                }
                else
                
                throw;
            }

            return redeemPointsResponse;
        }

        /// <summary>
        /// This method is used to initialize RedeemPoints response.
        /// </summary>
        /// <returns>
        /// RedeemPoints SearchResult
        /// </returns>
        private RedeemPointsSearchResult InitializeRedeemPointsResponse()
        {
            RedeemPointsSearchResult redeemPointsResponse = null;
            try
            {
                redeemPointsResponse = new RedeemPointsSearchResult();

            }
            catch
            {
                throw;
            }

            return redeemPointsResponse;

        }

        /// <summary>
        /// This method validates the RedeemPoints request
        /// </summary>
        /// <param name="participantIdentity">This parameter is used to take the input
        /// for the participantIdentity</param>
        /// <returns>
        /// Service status
        /// </returns>
        private ServiceStatus ValidateRedeemPointsRequest(RedeemPointsSearchOptions searchOptions)
        {
            // Runs every check instead of stopping at the first failure. Each failing check
            // overwrites status and logs its own entry, so the last failure wins. A missing order
            // id and a missing account, for example, log twice and return PARTICIPANT_ERROR.
            ServiceStatus status = null;
            try
            {
                // redemptionDetails, orderInformation, redemptionInformation and
                // participantIdentity are dereferenced directly. If any of them is null, a
                // NullReferenceException is thrown, which RedeemPoints rethrows and the entry
                // point reports as PROCESS_FAILURE.
                if (String.IsNullOrWhiteSpace(searchOptions.redemptionDetails.orderInformation.currentOrderId))
                {
                    status = PopulateStatus(ErrorFields.DATA_VALIDATION_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "RedeemPoints - Current order Id", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing Current Order ID", Severity.Critical);
                }
                // Invoice ids made only of spaces count as missing.
                if (String.IsNullOrWhiteSpace(searchOptions.redemptionDetails.redemptionInformation.invoiceId))
                {
                    status = PopulateStatus(ErrorFields.DATA_VALIDATION_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "RedeemPoints - Missing InvoiceId", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing InvoiceId", Severity.Critical);
                }
                // Only the presence of the amount is checked; zero or negative amounts pass.
                if (!searchOptions.redemptionDetails.redemptionInformation.pointAmount.HasValue)
                {
                    status = PopulateStatus(ErrorFields.DATA_VALIDATION_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "RedeemPoints - Missing Points amount)", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing Points amount", Severity.Critical);
                }

                // The account check comes last, so PARTICIPANT_ERROR overrides any
                // DATA_VALIDATION_ERROR set above.
                if (string.IsNullOrWhiteSpace(
                  searchOptions.participantIdentity.accountIdentifier))
                {
                    status = PopulateStatus(ErrorFields.PARTICIPANT_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "RedeemPoints - Missing AccountIdentifier(s)", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing AccountIdentifier(s)", Severity.Critical);
                }

                // status is still null only when all four checks passed.
                if (status == null)
                {
                    status = PopulateStatus(ErrorFields.SUCCESS, null, true);
                }
            }
            catch
            {
                throw;
            }

            return status;
        }


        /// <summary>
        /// This method is used to build the RedeemPoints request.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Redeem Points Request
        /// </returns>
        private RedeemPointsRequest BuildRedeemPointsRequest(
            RedeemPointsSearchOptions searchOptions, ApplicationData applicationData, IEvent iEvent)
        {
            RedeemPointsRequest redeemPointsRequest = null;
            try
            {
                if (searchOptions != null)
                {
                    // Created only for non-null options. Validation has already required that,
                    // along with the nested sections this method checks again.
                    redeemPointsRequest = new RedeemPointsRequest();
                    redeemPointsRequest.AccountNumber = searchOptions.participantIdentity.accountIdentifier;
                    // A missing ClientIdentifier attribute is sent as an empty string.
                    redeemPointsRequest.ClientID = applicationData.GetAttributeValueByCd("ClientIdentifier") != null ? applicationData.GetAttributeValueByCd("ClientIdentifier") : string.Empty;

                    if (searchOptions.redemptionDetails != null)
                    {
                        if (searchOptions.redemptionDetails.orderInformation != null)
                        {
                            // orderTotalAmount goes through Convert.ToInt32, so it is sent as a
                            // whole number under that method's rounding and overflow rules.
                            redeemPointsRequest.OrderTotalAmount = Convert.ToInt32(searchOptions.redemptionDetails.orderInformation.orderTotalAmount);                               
                            // Validation has rejected blank order ids, so the Int64.MinValue
                            // fallback is not taken here. Convert.ToInt64 accepts surrounding
                            // spaces, so " 42 " becomes 42, while "42A" throws a FormatException
                            // that RedeemPoints turns into DATA_VALIDATION_ERROR.
                            redeemPointsRequest.OrderNumber = !string.IsNullOrEmpty(searchOptions.redemptionDetails.orderInformation.currentOrderId) ? Convert.ToInt64(searchOptions.redemptionDetails.orderInformation.currentOrderId) : Int64.MinValue;

                        }
                        if (searchOptions.redemptionDetails.redemptionInformation != null)
                        {
                            // pointAmount is required by validation, so the 0 fallback does not
                            // apply on this path; the value is sent as an int.
                            redeemPointsRequest.PointRedemptionAmount = searchOptions.redemptionDetails.redemptionInformation.pointAmount.HasValue ? Convert.ToInt32(searchOptions.redemptionDetails.redemptionInformation.pointAmount) : 0;
                            // The invoice id is required by validation. The supplemental cash
                            // amount is optional and is sent as null when absent.
                            redeemPointsRequest.InvoiceNumber = searchOptions.redemptionDetails.redemptionInformation.invoiceId != null ? searchOptions.redemptionDetails.redemptionInformation.invoiceId : string.Empty;
                            redeemPointsRequest.SupplementalCashAmount = searchOptions.redemptionDetails.redemptionInformation.supplementalCashAmount != null ? searchOptions.redemptionDetails.redemptionInformation.supplementalCashAmount : null;
                        }
                    }
                }
            }
            catch
            {
                throw;
            }

            return redeemPointsRequest;
        }

        /// <summary>
        /// This method is used to process the RedeemPoints response.
        /// </summary>
        /// <param name="redeemPointsRequest">This parameter is used to take the input
        /// for the redeemPointsRequest</param>
        /// <returns>
        /// Redeem Points Response
        /// </returns>
        private RedeemPointsSearchResult ProcessRedeemPointsResponse(RedeemPointsRequest valdaTroRedeemPointsRequest, RedeemPointsSearchOptions searchOptions, ApplicationData applicationData)
        {

            ServiceStatus svcCallStatus;
            RedeemPointsResponse valdaTroResponse;
            // A new result per call; the transaction reference is set only when the provider
            // reports no error.
            RedeemPointsSearchResult redeemPointsResponse = new RedeemPointsSearchResult();
            try
            {
                // The options and application data are passed down with the request, although only
                // the request object is serialized.
                valdaTroResponse = InvokeValdaTroForRedeemPoints(valdaTroRedeemPointsRequest, searchOptions, applicationData, out svcCallStatus);
                if(svcCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (valdaTroResponse != null)
                    {
                        if (valdaTroResponse.Error)
                        {
                            // On an error reply, the provider code picks the MARS status and its
                            // message becomes the single detail line.
                            redeemPointsResponse.status = GetMarsStatusFromValdaTroResponse(valdaTroResponse.ErrorCode.ToString(), valdaTroResponse.ErrorMessage);
                        }
                        else
                        {
                            redeemPointsResponse.transactionInformation = new TransactionInformation();
                            // The provider's TransactionNumber becomes the MARS
                            // transactionReferenceCode; no other reply fields are mapped.
                            redeemPointsResponse.transactionInformation.transactionReferenceCode = valdaTroResponse.TransactionNumber ?? string.Empty;
                            
                              redeemPointsResponse.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
                           
                        }
                    }
                }
                else {
                    // TIMEOUT or SUBSYTEM_EXCEPTION from the invoke step is returned as is.
                    redeemPointsResponse.status = svcCallStatus;
                }
                return redeemPointsResponse;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        ///   This method validates RedeemPoints service call.
        /// </summary>
        ///
        /// This parameter is used to take the input
        /// for the svcRequest</param>
        /// <returns>
        ///	 ValdaTrovice Request.
        /// </returns>
        private RedeemPointsResponse InvokeValdaTroForRedeemPoints(RedeemPointsRequest valdaTroRedeemPointsRequest, RedeemPointsSearchOptions searchOptions, ApplicationData applicationData, out ServiceStatus serviceCallStatus)
        {
            // Same POST handling as the CancelPoints call, sent to the RedeemPointsUri setting;
            // the outcome is reported through the out status as in the other invoke methods.
            RedeemPointsResponse result = null;
            serviceCallStatus = new ServiceStatus();
            ErrorResponse errorRes;
            string baseAddress = string.Empty;
            if (ConfigurationManager.AppSettings["BaseAddress"] != null)
            {
                baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            }
            try
            {
                // The event code here is ValdaTro.PointRedemption, which is the code used for this
                // call's service id lookup.
                InitializeProviderEvent(marsEvent, "PointRedemption");
                EventServiceHelper.MakeLogEntry("Sending RedeemPoints request to ValdaTro", providerEvent,
                AppDomain.CurrentDomain.FriendlyName, valdaTroRedeemPointsRequest, Severity.Low);
                providerEvent.StartDateTime = DateTime.Now;
                int timeOut;
                var client = new HttpClient
                {
                    Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeOut))
                        ? TimeSpan.FromMilliseconds(timeOut)
                        : TimeSpan.FromMilliseconds(60000)
                };

                client.DefaultRequestHeaders.Add("AppToken", ConfigurationManager.AppSettings["AppToken"]);
                client.BaseAddress = new Uri(baseAddress);

                // The request object, including OrderNumber and amounts, is serialized to JSON and
                // posted as a UTF-8 body.
                var jsonData = serializer.Serialize(valdaTroRedeemPointsRequest);
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

                // .Result blocks until the reply arrives; a timeout becomes the AggregateException
                // handled as TIMEOUT below.
                var response = client.PostAsync(ConfigurationManager.AppSettings["RedeemPointsUri"], content).Result;
               
                dynamic responseBody = response.Content.ReadAsAsync<Object>().Result;
                if (response.IsSuccessStatusCode)
                {

                    result = serializer.Deserialize<RedeemPointsResponse>(responseBody.ToString());

                }
                else
                {
                    if (responseBody != null)
                    {
                        errorRes = serializer.Deserialize<ErrorResponse>(responseBody.ToString());
                        RedeemPointsResponse valdaTroresult = new RedeemPointsResponse();
                        valdaTroresult.ErrorMessage = errorRes.Message;
                        // ErrorCode "0" makes the mapping step report SUBSYTEM_EXCEPTION with the
                        // message taken from the error body.
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                    else
                    {
                        RedeemPointsResponse valdaTroresult = new RedeemPointsResponse();
                        valdaTroresult.ErrorMessage = response.ReasonPhrase;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                }
                UpdateProviderEvent(Mode.BatchEnd);
                EventServiceHelper.MakeLogEntry("Received RedeemPoints Response from ValdaTro", providerEvent,
                                        AppDomain.CurrentDomain.FriendlyName, result, Severity.Low);
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
            }
            catch (AggregateException tEx) when (tEx.InnerException is TaskCanceledException)
            {
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                       tEx, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return result;

        }

        #endregion

        #region ReturnPoints

        /// <summary>
        /// This method validates ReturnPoints search.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>        
        /// <returns>
        ///  DemographicsSearch.
        /// </returns>
        public ReturnPointsSearchResult ReturnPoints(
          ReturnPointsSearchOptions searchOptions, ApplicationData appData,
            IEvent iEvent)
        {
            // Same order as the other operations, but the process step fills the initialized
            // result in place through a ref parameter instead of returning a new one.
            ReturnPointsSearchResult returnPointsResponse = null;
            try
            {
                marsEvent = iEvent;
                returnPointsResponse = InitializeReturnPointsResponse();
                // searchOptions must be non-null: its participantIdentity is read before
                // validation can report anything.
                ServiceStatus serviceCallStatus = ValidateReturnPointsRequest(searchOptions.participantIdentity);
                if (serviceCallStatus.StatusCode == GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    ReturnPointsRequest returnPointsRequest = BuildReturnPointsRequest(
                        searchOptions, appData);
                    // On success or provider error, the status and transaction information are
                    // written into returnPointsResponse itself.
                    ProcessReturnPointsResponse(returnPointsRequest, searchOptions, appData, ref returnPointsResponse);
                }
                else
                {
                    returnPointsResponse.status = serviceCallStatus;
                }
            
            }
            catch
            {
                throw;
            }

            return returnPointsResponse;
        }

        /// <summary>
        /// This method is used to initialize ReturnPoints response.
        /// </summary>
        /// <returns>
        /// ReturnPoints SearchResult
        /// </returns>
        private ReturnPointsSearchResult InitializeReturnPointsResponse()
        {
            ReturnPointsSearchResult returnPointsResponse = null;
            try
            {
                // This object is what the caller finally receives on every non-exception path.
                returnPointsResponse = new ReturnPointsSearchResult();

            }
            catch
            {
                throw;
            }

            return returnPointsResponse;

        }

        /// <summary>
        /// This method validates the ReturnPoints request
        /// </summary>
        /// <param name="participantIdentity">This parameter is used to take the input
        /// for the participantIdentity</param>
        /// <returns>
        /// Service status
        /// </returns>
        private ServiceStatus ValidateReturnPointsRequest(ParticipantIdentity participantIdentity)
        {
            ServiceStatus status = null;
            try
            {
                // A null identity throws NullReferenceException and becomes PROCESS_FAILURE in the
                // entry point; only the account identifier is validated.
                if (!string.IsNullOrWhiteSpace(
                  participantIdentity.accountIdentifier))
                {
                    status = PopulateStatus(ErrorFields.
                     SUCCESS, null, true);
                }
                else
                {
                    status = PopulateStatus(ErrorFields.PARTICIPANT_ERROR, new Dictionary<string,string>(), true);
                    EventServiceHelper.MakeLogEntry(
                        "ReturnPoints - Missing AccountIdentifier(s)", marsEvent,
                            AppDomain.CurrentDomain.FriendlyName, "Missing AccountIdentifier(s)", Severity.Critical);
                }
            }
            catch
            {
                throw;
            }

            return status;
        }

        /// <summary>
        /// This method is used to build the ReturnPoints request.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions</param>
        /// <returns>
        /// Redeem Points Request
        /// </returns>
        private ReturnPointsRequest BuildReturnPointsRequest(
            ReturnPointsSearchOptions searchOptions, ApplicationData appData)
        {
            ReturnPointsRequest returnPointsRequest = null;
            try
            {
                if (searchOptions != null)
                {
                    // Created only for non-null options; the account number is copied without a
                    // fallback.
                    returnPointsRequest = new ReturnPointsRequest();
                    returnPointsRequest.AccountNumber = searchOptions.participantIdentity.accountIdentifier;
                    returnPointsRequest.ClientID = appData.
                      GetAttributeValueByCd(
                      "ClientIdentifier") != null ? appData.
                      GetAttributeValueByCd("ClientIdentifier") : string.Empty;
                    if (searchOptions.returnDetails != null)
                    {
                        if (searchOptions.returnDetails.returnInformation != null)
                        {
                            // A missing amount becomes 0 points; unlike RedeemPoints, nothing has
                            // validated its presence.
                            returnPointsRequest.PointReturnAmount = searchOptions.returnDetails.returnInformation.pointAmount.HasValue ? Convert.ToInt32(searchOptions.returnDetails.returnInformation.pointAmount) : 0;
                            returnPointsRequest.InvoiceNumber = searchOptions.returnDetails.returnInformation.invoiceId != null ? searchOptions.returnDetails.returnInformation.invoiceId : string.Empty;
                            // An empty original reference is sent as an empty string rather than
                            // null.
                            returnPointsRequest.OriginalTransactionNumber = !string.IsNullOrEmpty(searchOptions.returnDetails.returnInformation.originalTransactionReferenceCode) ? searchOptions.returnDetails.returnInformation.originalTransactionReferenceCode : string.Empty;
                            // OriginalOrderNumber is filled only when returnInformation exists,
                            // even though it reads from returnOrderInformation; otherwise it keeps
                            // its default.
                            returnPointsRequest.OriginalOrderNumber = searchOptions.returnDetails.returnOrderInformation != null ? (searchOptions.returnDetails.returnOrderInformation.originalOrderId ?? string.Empty) : string.Empty;
                        }
                        // OrderNumber is Int64.MinValue when there is no returnOrderInformation or
                        // its current order id is empty. A non-numeric id throws FormatException,
                        // which reaches the entry point as PROCESS_FAILURE.
                        returnPointsRequest.OrderNumber = searchOptions.returnDetails.returnOrderInformation != null ? (!string.IsNullOrEmpty(searchOptions.returnDetails.returnOrderInformation.currentOrderId) ? Convert.ToInt64(searchOptions.returnDetails.returnOrderInformation.currentOrderId) : Int64.MinValue) : Int64.MinValue;
                    }
                }
            }
            catch
            {
                throw;
            }

            return returnPointsRequest;
        }

        /// <summary>
        /// This method is used to process the ReturnPoints response.
        /// </summary>
        /// <param name="pReturnPointsRequest">This parameter is used to take the input
        /// for the pReturnPointsRequest</param>
        /// <returns>
        /// Redeem Points Response
        /// </returns>
        private void ProcessReturnPointsResponse(ReturnPointsRequest pReturnPointsRequest, ReturnPointsSearchOptions searchOptions, 
            ApplicationData appData, ref ReturnPointsSearchResult returnPointResponse)
        {
            // Writes into the caller's result. With a SUCCESS call status and a null reply object,
            // the result keeps no status.
            try
            {

                ServiceStatus svcCallStatus;
                ReturnPointsResponse valdaTroResponse;

                // The out status describes the HTTP exchange; the provider's own verdict is read
                // from valdaTroResponse.Error.
                valdaTroResponse = InvokeValdaTroForReturnPoint(
                    pReturnPointsRequest, searchOptions, appData, out svcCallStatus);
                if (svcCallStatus.StatusCode == 
                 GetStatusCodeFromErrorMessage(ErrorFields.SUCCESS))
                {
                    if (valdaTroResponse != null)
                    {
                        if (valdaTroResponse.Error)
                        {
                            // On an error reply, the provider code picks the MARS status, and the
                            // provider message is the only detail line.
                            returnPointResponse.status = GetMarsStatusFromValdaTroResponse(valdaTroResponse.ErrorCode.ToString(), valdaTroResponse.ErrorMessage);
                        }
                        else
                        {
                            returnPointResponse.transactionInformation = new TransactionInformation();
                            // The provider's TransactionNumber becomes transactionReferenceCode,
                            // or an empty string when absent.
                            returnPointResponse.transactionInformation.transactionReferenceCode = valdaTroResponse.TransactionNumber ?? string.Empty;
                            returnPointResponse.status = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
                        }
                    }
                }
                else
                {
                    // Transport failures overwrite the status on the caller's result.
                    returnPointResponse.status = svcCallStatus;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        ///   This method validates ReturnPoints service call.
        /// </summary>
        ///
        /// This parameter is used to take the input
        /// for the svcRequest</param>
        /// <returns>
        ///	 ValdaTrovice Request.
        /// </returns>
        private ReturnPointsResponse InvokeValdaTroForReturnPoint(
          ReturnPointsRequest returnPointRequest, ReturnPointsSearchOptions searchOptions,
          ApplicationData appData, out ServiceStatus serviceCallStatus)
        {
            // POST to the ReturnPointsUri setting under event code ValdaTro.ReturnPoints.
            // Configuration, timeout and error handling match the other invoke methods.
            ReturnPointsResponse result = null;
            serviceCallStatus = new ServiceStatus();
            ErrorResponse errorRes;
            string baseAddress = string.Empty;
            if (ConfigurationManager.AppSettings["BaseAddress"] != null)
            {
                baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            }
            try
            {
                InitializeProviderEvent(marsEvent, "ReturnPoints");
                EventServiceHelper.MakeLogEntry("Sending ReturnPoints request to ValdaTro", providerEvent,
                AppDomain.CurrentDomain.FriendlyName, returnPointRequest, Severity.Low);
                providerEvent.StartDateTime = DateTime.Now;
                int timeOut;
                var client = new HttpClient
                {
                    Timeout = (int.TryParse(ConfigurationManager.AppSettings["TimeOut"], out timeOut))
                        ? TimeSpan.FromMilliseconds(timeOut)
                        : TimeSpan.FromMilliseconds(60000)
                };

                client.DefaultRequestHeaders.Add("AppToken", ConfigurationManager.AppSettings["AppToken"]);
                client.BaseAddress = new Uri(baseAddress);
                // Only the request object is serialized into the JSON body.
                var jsonData = serializer.Serialize(returnPointRequest);
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
                var response = client.PostAsync(ConfigurationManager.AppSettings["ReturnPointsUri"], content).Result;
                dynamic responseBody = response.Content.ReadAsAsync<Object>().Result;
                if (response.IsSuccessStatusCode)
                {

                    result = serializer.Deserialize<ReturnPointsResponse>(responseBody.ToString());

                }
                else
                {
                    if (responseBody != null)
                    {
                        errorRes = serializer.Deserialize<ErrorResponse>(responseBody.ToString());
                        ReturnPointsResponse valdaTroresult = new ReturnPointsResponse();
                        valdaTroresult.ErrorMessage = errorRes.Message;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                    else
                    {
                        ReturnPointsResponse valdaTroresult = new ReturnPointsResponse();
                        valdaTroresult.ErrorMessage = response.ReasonPhrase;
                        valdaTroresult.ErrorCode = "0";
                        valdaTroresult.Error = true;
                        result = valdaTroresult;
                    }
                }
                // The provider event is closed as BatchEnd once a reply has been handled, whatever
                // its HTTP status.
                UpdateProviderEvent(Mode.BatchEnd);
                EventServiceHelper.MakeLogEntry("Received ReturnPoints Response from ValdaTro", providerEvent,
                                        AppDomain.CurrentDomain.FriendlyName, result, Severity.Low);
                serviceCallStatus = PopulateStatus(ErrorFields.SUCCESS, new Dictionary<string,string>(), true);
            }
            catch (AggregateException tEx) when (tEx.InnerException is TaskCanceledException)
            {
                // Timeouts close the provider event as BatchError before the TIMEOUT status is
                // set.
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.
                  TIMEOUT, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                       tEx, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            catch (Exception ex)
            {
                UpdateProviderEvent(Mode.BatchError);
                serviceCallStatus = PopulateStatus(ErrorFields.
                  SUBSYTEM_EXCEPTION, new Dictionary<string, string>(), true);
                EventServiceHelper.MakeLogEntry("ProcessingError", providerEvent,
                                        ex, AppDomain.CurrentDomain.FriendlyName, Severity.Critical);
            }
            return result;

        }

        #endregion

        #region Generic Methods

            /// <summary>
            /// Creates and records a child event named "ValdaTro.&lt;operationName&gt;" for one
            /// provider call. It must run before any use of providerEvent in an Invoke method.
            /// </summary>
            private void InitializeProviderEvent(IEvent parentEvent,
            string operationName)
            {
                // ClientName comes from the marsEvent field, while the parent comes from
                // parentEvent. Every caller passes marsEvent, so both come from the same event.
                try
                {
                    string providerName = "ValdaTro";
                    // Initialize provider event
                    providerEvent =
                        InitializeEvent(
                        providerName + "." + operationName, marsEvent.ClientName, parentEvent);

                    // Create performance event
                    MMSEvent mmsEvent = providerEvent as MMSEvent;
                    // The event is recorded as soon as it is created; UpdateProviderEvent records
                    // it again when the call finishes.
                    EventServiceHelper.CreateEvent(mmsEvent);
                }
                catch
                {
                    throw;
                }
        }

        /// <summary>
        /// Builds the child event with a new EventID, the parent's TransactionID so both share a
        /// transaction, Online mode and the current time as its start. parentEvent must be
        /// non-null, because its TransactionID is read.
        /// </summary>
        private IEvent InitializeEvent(string serviceCode, string clientName, IEvent parentEvent)
        {
            IEvent rtnEvent = null;
            try
            {
                rtnEvent = new MMSEvent();
                // The as cast gives a null ParentEvent when the parent is not an MMSEvent, while
                // the TransactionID is still copied.
                rtnEvent.ParentEvent = parentEvent as MMSEvent;
                rtnEvent.EventID = Guid.NewGuid();
                rtnEvent.TransactionID = parentEvent.TransactionID;
                // The service id is looked up from the "ValdaTro.<operation>" code.
                rtnEvent.ServiceID = EventServiceHelper.GetServiceIdFromServiceCode(serviceCode);
                rtnEvent.ClientName = clientName;
                rtnEvent.StartDateTime = DateTime.Now;
                rtnEvent.Mode = Mode.Online;

            }
            catch
            {
                throw;
            }

            return rtnEvent;
        }

        /// <summary>
        /// Reads the numeric code before the first '|' of an ErrorFields string;
        /// "1001|detail|message" yields 1001. Null, blank or non-numeric prefixes yield 0.
        /// </summary>
        private long GetStatusCodeFromErrorMessage(string errorMessage)
        {
            long statusCode = 0;
            try
            {
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    string[] messageParts = errorMessage.Split('|');
                    if (messageParts.Length > 0)
                    {
                        // TryParse leaves statusCode at 0 on failure, so an unparsable prefix
                        // compares as code 0.
                        long.TryParse(messageParts[0], out statusCode);
                    }
                }
            }
            catch
            {
                throw;
            }

            return statusCode;
        }

        /// <summary>
        /// Turns an ErrorFields string of the form code|detail|message into a ServiceStatus. The
        /// string must have at least three parts, or indexing throws IndexOutOfRangeException. A
        /// null string throws NullReferenceException.
        /// </summary>
        private ServiceStatus PopulateStatus(string errorMessage, Dictionary<string, string> parameters, bool populateDetailedMessage)
        {
            string message;
            ServiceStatus status = null;
            try
            {
                status = new ServiceStatus();
                status.DetailedMessage = new Collection<string>();
                // Example: "12|Call to {Name} failed|Error" with Name=ValdaTro gives StatusCode
                // 12, the detail "Call to ValdaTro failed" and StatusMessage "Error".
                string[] messageParts = errorMessage.Split('|');
                if (messageParts.Length > 0)
                {
                    int number;
                    // A code part that is not an integer becomes StatusCode 0.
                    status.StatusCode = int.TryParse(
                     messageParts[0], out number) ? number : 0;
                    if (populateDetailedMessage)
                    {
                        // The detail part is read only when populateDetailedMessage is true. With
                        // false, DetailedMessage stays empty so callers can add their own text, as
                        // GetMarsStatusFromValdaTroResponse does.
                        message = messageParts[1];
                        if (parameters != null)
                        {
                            foreach (KeyValuePair<string, string> param in parameters)
                            {
                                // Keys are matched as plain text without braces, so a key also
                                // replaces any other occurrence of the same word in the detail.
                                // Brace stripping sits inside the loop, so it happens only when at
                                // least one parameter is given. With null or empty parameters,
                                // braces stay in the text.
                                message = message.Replace(param.Key, param.Value);
                                message = message.Replace("{", "");
                                message = message.Replace("}", "");
                            }
                        }
                        status.DetailedMessage.Add(message);
                    }
                    // StatusMessage is filled whether or not the detail part was used.
                    status.StatusMessage = messageParts[2];
                }
            }
            catch
            {
                throw;
            }

            return status;
        }

        /// <summary>
        /// Maps a provider error code string to a MARS status and keeps the provider message as the
        /// only detail line. The mapping is: "0" SUBSYTEM_EXCEPTION; "1" INVALID_NUMBER; "2"
        /// PAYMENT_POINTS_ERROR; "3"–"5" FAILOVER_SUCCESS; "6", "7", "11", "12"
        /// AUTHENTICATION_FAILURE; "8"–"10", "98" PAYMENT_ERROR; "99" and any other string
        /// UNKNOWN_ERROR.
        /// </summary>
        private ServiceStatus GetMarsStatusFromValdaTroResponse(string errorCode, string message)
        {
            ServiceStatus serviceStatus = null;
            try
            {
                switch (errorCode)
                {
                    // Code "0" is also what the invoke methods set for non-2xx HTTP replies, so
                    // transport-level errors land here.
                    case "0":
                        serviceStatus = PopulateStatus(ErrorFields.SUBSYTEM_EXCEPTION, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                    case "1":
                        serviceStatus = PopulateStatus(ErrorFields.INVALID_NUMBER, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                    case "2":
                        serviceStatus = PopulateStatus(ErrorFields.PAYMENT_POINTS_ERROR, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                    // Cases match exact text, so "05" or " 5" falls to the default branch.
                    case "3":
                    case "4":
                    case "5":
                        serviceStatus = PopulateStatus(ErrorFields.FAILOVER_SUCCESS, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                    case "6":
                    case "7":
                    case "11":
                    case "12":
                        serviceStatus = PopulateStatus(ErrorFields.AUTHENTICATION_FAILURE, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                    case "8":
                    case "9":
                    case "10":
                    case "98":
                        serviceStatus = PopulateStatus(ErrorFields.PAYMENT_ERROR, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                    case "99":
                        serviceStatus = PopulateStatus(ErrorFields.UNKNOWN_ERROR, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                    // Unlisted codes, including null, share UNKNOWN_ERROR with "99".
                    default:
                        serviceStatus = PopulateStatus(ErrorFields.UNKNOWN_ERROR, null, false);
                        serviceStatus.DetailedMessage.Add(message);
                        break;
                }

            }
            catch
            {
                throw;
            }

            return serviceStatus;
        }

        /// <summary>
        /// Stamps the end time and final mode on providerEvent and records it again through
        /// CreateEvent, so it must follow InitializeProviderEvent for the same call. Callers pass
        /// BatchEnd after a completed HTTP exchange and BatchError after an exception.
        /// </summary>
        private void UpdateProviderEvent(
            Mode mode)
        {
            try
            {
                // Set event end time and mode
                providerEvent.EndDateTime = DateTime.Now;
                providerEvent.Mode = mode;

                // Update provider event
                MMSEvent mmsEvent = providerEvent as MMSEvent;
                // The same event object, with its EventID unchanged, is passed to CreateEvent a
                // second time, now carrying the end time and mode.
                EventServiceHelper.CreateEvent(mmsEvent);
            }
            catch
            {
                throw;
            }
        }
        #endregion
        #region IDisposable

        /// <summary>
        /// Destructor
        /// </summary>
        ~ValdaTroPointBankService()
        {
            // The finalizer only reaches Dispose(false), which only marks the instance as
            // disposed.
            Dispose(false);
        }

        /// <summary>
        /// IDisposable.Dispose method to ensure that object's resources are freed
        /// in a non-garbage collected way
        /// Can be called by the Unload method from within MARS to give your component a
        /// chance to clean up resources it used to perform processes
        /// by invoking the current class Services.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize after Dispose(true) keeps the finalizer from making a second pass.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method to release resources
        /// </summary>
        /// <param name="disposeManagedResources">Whether or not managed resources should 
        /// be disposed</param>
        protected virtual void Dispose(bool disposeManagedResources)
        {
            // Nothing is released here; the guard only makes repeated calls harmless.
            if (!this.disposed)
            {
                // Make dispose
                this.disposed = true;
            }
        }

        #endregion

        #region Reverse Points
    /// <summary>
    /// Current class Services for the ReversePoints reward type.
    /// </summary>
    /// <param name="data">This parameter is used to take the input
    ///			 for the searchOptions and apploication Data</param>
    /// <returns>
    ///  ReversePointsSearch.
    /// </returns>

        public ReversePointsSearchResult ReversePoints(ReversePointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            // Stub: there is no validation and no provider call. marsEvent is still updated, so
            // the log entry below is attached to this request's event.
            ReversePointsSearchResult reversePointsResponse = null;
            try
            {
                marsEvent = iEvent;
                reversePointsResponse = new ReversePointsSearchResult();
                // With null parameters, the NOT_IMPLEMENTED detail is kept exactly as written.
                reversePointsResponse.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                // The whole result object is logged at Low severity, so each NOT_IMPLEMENTED
                // answer can be traced per request.
                EventServiceHelper.MakeLogEntry("ReversePointsResponse", marsEvent,
                        AppDomain.CurrentDomain.FriendlyName, reversePointsResponse, Severity.Low);
            }
            catch
            {
                throw;
            }
            return reversePointsResponse;
        }
        #endregion

        #region Issue Points
        /// <summary>
        ///   Current class Services for the IssuePoints reward type.
        /// </summary>
        /// <param name="searchOptions">This parameter is used to take the input
        /// for the searchOptions and apploication Data</param>
        /// <returns>
        ///  IssuePointsSearch.
        /// </returns>

        public IssuePointsSearchResult IssuePoints(IssuePointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            // Stub for issuing points. searchOptions and appData are not inspected, so any
            // payload, including null, gets the same NOT_IMPLEMENTED result.
            IssuePointsSearchResult issuePointsResponse = null;
            try
            {
                marsEvent = iEvent;
                issuePointsResponse = new IssuePointsSearchResult();
                issuePointsResponse.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("IssuePointsResponse", marsEvent,
                      AppDomain.CurrentDomain.FriendlyName, issuePointsResponse, Severity.Low);
            }
            catch
            {
                throw;
            }
            return issuePointsResponse;
        }
        #endregion

        #region TransactionHistory
   /// <summary>
   /// Current class Services for the TransactionHistory reward type.
   /// </summary>
   /// <param name="searchOptions">This parameter is used to take the input
   /// for the searchOptions and apploication Data</param>
   /// <returns>
   /// TransactionHistorySearch.
   /// </returns>

        public TransactionSearchResult TransactionHistory(TransactionSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            // Returns NOT_IMPLEMENTED with no history entries; the result carries only a status.
            TransactionSearchResult transactionHistoryResponse = null;
            try
            {
                marsEvent = iEvent;
                transactionHistoryResponse = new TransactionSearchResult();
                transactionHistoryResponse.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("TransactionHistoryResponse", marsEvent,
                      AppDomain.CurrentDomain.FriendlyName, transactionHistoryResponse, Severity.Low);
            }
            catch
            {
                throw;
            }

            return transactionHistoryResponse;
        }
        #endregion

        #region HoldPoints

    /// <summary>
    /// Current class Services for the HoldPoints reward type.
    /// </summary>
    /// <param name="searchOptions">This parameter is used to take the input
    /// for the searchOptions and apploication Data</param>
    /// <returns>
    ///  HoldPointsSearch.
    /// </returns>
        public HoldPointsSearchResult HoldPoints(HoldPointsSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            // Stub for holding points: a new result with NOT_IMPLEMENTED is returned and logged
            // without contacting the provider.
            HoldPointsSearchResult holdPointsResponse = null;
            try
            {
                marsEvent = iEvent;
                holdPointsResponse = new HoldPointsSearchResult();
                holdPointsResponse.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("HoldPointsResponse", marsEvent,
                      AppDomain.CurrentDomain.FriendlyName, holdPointsResponse, Severity.Low);
            }
            catch
            {
                throw;
            }
            return holdPointsResponse;
        }
        #endregion

        #region ServiceStatusCheck
    /// <summary>
    /// Current class Services for the ServiceStatusCheck reward type.
    /// </summary>
    /// <param name="searchOptions">This parameter is used to take the input
    /// for the searchOptions and apploication Data</param>
    /// <returns>
    ///  ServiceStatusCheckSearch.
    /// </returns>
        public ServiceStausSearchResult ServiceStatusCheck(ServiceStatusCheckSearchOptions searchOptions, ApplicationData appData, IEvent iEvent)
        {
            // Answers NOT_IMPLEMENTED without contacting the provider, so it cannot detect an
            // unreachable ValdaTro endpoint.
            ServiceStausSearchResult serviceStatusCheckResponse = null;
            try
            {
                marsEvent = iEvent;
                serviceStatusCheckResponse = new ServiceStausSearchResult();
                serviceStatusCheckResponse.status = PopulateStatus(ErrorFields.NOT_IMPLEMENTED, null, true);
                EventServiceHelper.MakeLogEntry("ServiceStatusCheckResponse", marsEvent,
                        AppDomain.CurrentDomain.FriendlyName, serviceStatusCheckResponse, Severity.Low);
            }
            catch
            {
                throw;
            }
            return serviceStatusCheckResponse;
        }
        #endregion
    }
}
