/*
 * Wraps the patient endpoints as JSON POSTs through SendPostAsync, each returning the server's
 * ApiResponse with the payload type named in its signature. Most methods take a session id and
 * pass it with default for the contact id, so only the X-SessionId header goes out.
 * ValidatePatientPIN, SendAuthenticationPIN, GetPatientsForUser and GetPatientProfile send no
 * session or contact header.
 */
using Newtonsoft.Json;
using TorvaNia.Base.Models;
using static TorvaNia.Base.Services.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TorvaNia.RxWebApi
{
    public class Patient : BaseApi , IPatient
    {
        public Patient(string baseUrl, HttpClient httpClient) : base(baseUrl, httpClient)
        {
        }

        public async Task<ApiResponse<string>> AuthorizeNewPatient(AuthorizeInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/AuthorizeNewPatient", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<string>> ValidatePatientPIN(ValidateInfo info)
        {
            return await SendPostAsync<string>("Patient/ValidatePatientPIN", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<string>> ResendPatientPIN(PatientInfo info, Guid sessionId)
        {
            // default(Guid?) is the same null contact id that the bare default gives in the other
            // calls; the explicit type changes nothing.
            return await SendPostAsync<string>("Patient/ResendPatientPIN", JsonConvert.SerializeObject(info),default(Guid?), sessionId);
        }

        public async Task<ApiResponse<string>> RemovePatient(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/RemovePatient", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<string>> SendAuthenticationPIN(ValidateInfo info)
        {
            return await SendPostAsync<string>("Patient/SendAuthenticationPIN", JsonConvert.SerializeObject(info));
        }

        public async Task<ApiResponse<CompanyRefillContactName[]>> GetCompanyRefillContactNames(Guid sessionId)
        {
           // An empty body is posted, so the session header is the only input.
           return await SendPostAsync<CompanyRefillContactName[]>("Patient/GetCompanyRefillContactNames", "", default, sessionId);
        }

        public async Task<ApiResponse<TxProfile[]>> SubmitTxProfileReq(PatientInfo info, Guid sessionId)
        {
            // Returns an array of TxProfile; SubmitRxProfileReq below posts the same PatientInfo
            // shape to a different path and returns RxProfile items.
            return await SendPostAsync<TxProfile[]>("Patient/SubmitTxProfileReq", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<RxProfile[]>> SubmitRxProfileReq(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<RxProfile[]>("Patient/SubmitRxProfileReq", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<PatientStatement[]>> GetRxPatientStatement(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<PatientStatement[]>("Patient/GetRxPatientStatement", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<PatientCCDetail>> GetRxPatientCCInfo(PatientInfo info, Guid sessionId)
        {
            return await SendPostAsync<PatientCCDetail>("Patient/GetRxPatientCCInfo", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<string>> UpdateRxPatientCCInfo(CCInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/UpdateRxPatientCCInfo", JsonConvert.SerializeObject(info), default, sessionId);
        }

        /// <summary>
        /// Posts CCInfo with the session header, the same request shape as UpdateRxPatientCCInfo,
        /// only to a different path.
        /// </summary>
        public async Task<ApiResponse<string>> RemoveCreditCard(CCInfo info, Guid sessionId)
        {
            return await SendPostAsync<string>("Patient/RemoveCreditCard", JsonConvert.SerializeObject(info), default, sessionId);
        }

        public async Task<ApiResponse<List<AccountPatient>>> GetPatientsForUser(UserAccount account)
        {
            // The whole UserAccount object is serialized as the body, with no session header, so
            // whatever fields it serializes go to the server.
            return await SendPostAsync<List<AccountPatient>>("Patient/GetPatientsForUser", JsonConvert.SerializeObject(account));
        }

        public async Task<ApiResponse<PatientProfileResult>> GetPatientProfile(AccountPatientInfo patient)
        {
            // Also sent without a session header; the serialized AccountPatientInfo alone forms
            // the request.
            return await SendPostAsync<PatientProfileResult>("Patient/GetPatientProfile", JsonConvert.SerializeObject(patient));
        }
    }
}
