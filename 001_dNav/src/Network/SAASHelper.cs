/*
 * Sends patient data to the SaaS web service over HTTP and counts the outcome of each call in the
 * local database. Every public method takes a fresh HttpClient from SaaSWebServicesHttpClient,
 * adds the key, version, fingerprint and Basic auth headers through AddAPIAuthHeaders, then posts
 * or gets JSON. The endpoint and API key are read lazily from the stored web service config and
 * cached in static fields once found. Several calls retry once after a delay with "&take2"
 * appended to the query, and SyncIDFsFromPhoneToSAAS drives AttemptPostIDF for each unsynced IDF.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net;
using Xamarin.Forms;
using dNav.Interfaces;
using dNav.Common;
using dNav.Database;
using dNav.TitrationIntegrationHelper;

namespace dNav.Network
{
    public static class SAASHelper
    {
        /// <summary>
        /// Cached base address; it stays unset until the database config yields a non-empty value,
        /// so each client access repeats the lookup until then.
        /// </summary>
        private static string _wsSaaSAPI = "";
        private static readonly string UNKONWN_API_KEY = "bogus value";
        /// <summary>
        /// Holds the sentinel until a key is read from config; APIKey compares against the sentinel
        /// to decide whether to look the key up.
        /// </summary>
        private static string _apikey = UNKONWN_API_KEY;

        private static readonly string EncodedMediaType = "application/json";
        /// <summary>
        /// One handler is shared by every client. Clients are created with disposeHandler false, so
        /// disposing a client leaves this handler usable for the next one; with cookies off, no
        /// cookie state carries between calls.
        /// </summary>
        private static readonly HttpClientHandler _sharedHandler = new HttpClientHandler { UseCookies = false };
        private static readonly string UpdateDosageEndpoint = "PHEs";
        private static readonly string PostIDFEndpoint = "IDFs";
        private static readonly string GetApiInfoEndpoint = "";

        //add x-api-key: and x-app-version: ('included but not required') and authorization: headers
        private const string APIKeyHeaderKey = "x-api-key";
        private const string VersionInfoHeaderKey = "x-app-version";
        //-----> warning ***** if you change the name here, update iOS implementation 
        // since it directly uses the name 
        private const string AppFingerprintHeaderKey = "x-app-fingerprint";
        private const string AuthenticationHeaderValueScheme = "Basic";
        private const string ConfigResetStateEndpoint = "Config/ResetState";



        /// <summary>
        /// Builds a new HttpClient on each read, so default headers never carry over between calls.
        /// When no endpoint is configured yet, this client gets a fixed fallback base address while
        /// the next read tries the database again.
        /// </summary>
        private static HttpClient SaaSWebServicesHttpClient
        {
            get
            {
                if (string.IsNullOrEmpty(_wsSaaSAPI))
                {
                    _wsSaaSAPI = dNavDatabase.GetDatabaseInstance()?.GetWebServiceEndpointsConfig()?.SaaSWebServiceAPI ?? "";
                }

                string endPoint = string.IsNullOrEmpty(_wsSaaSAPI) ? "https://bogus.api.example/api/" : _wsSaaSAPI;

                HttpClient client = new HttpClient(_sharedHandler, false)
                {
                    BaseAddress = new Uri(endPoint)
                };

                return client;
            }
        }


        /// <summary>
        /// When the database, its config or the key is missing, null-coalescing falls back to the
        /// sentinel, so the lookup repeats on the next read.
        /// </summary>
        private static string APIKey
        {
            get
            {
                if (_apikey == UNKONWN_API_KEY)
                {
                    _apikey = dNavDatabase.GetDatabaseInstance()?.GetWebServiceEndpointsConfig()?.SaaSAPIKey ?? UNKONWN_API_KEY;
                }
                return _apikey;
            }
        }

        /// <summary>
        /// Formats version and build as "Version:Build" for the version header.
        /// </summary>
        private static string VersionInfo
        {
            get
            {
                var appVersion = DependencyService.Get<IAppVersion>();

                string M_m_rev = $"{appVersion.Version}:{appVersion.Build}";
                return M_m_rev;
            }
        }


        //used after successful heartbeat attempt
        public static async Task ConfigResetState(NewStateDTO resetSaaSDBToThisState)
        {
          // Posts the new state as JSON, with the ID, Scenario1up and ExtraData also in the query
          // string. On a failed status it waits, retries once with "&take2", and counts one
          // success or one failure for the whole call; exceptions from PostAsync are not caught
          // here and reach the caller.
          var Client = SaaSWebServicesHttpClient;

          AddAPIAuthHeaders(Client.DefaultRequestHeaders);
          
          var serializedPostData = JsonConvert.SerializeObject(resetSaaSDBToThisState);
          var contentToPost = new StringContent(serializedPostData, Encoding.UTF8, EncodedMediaType);


          // Example: ID 42, Scenario1up 3 and ExtraData "x" give
          // "Config/ResetState/42?Id=42&Scenario1up=3&ExtraData=x"; ExtraData is appended as is,
          // with no URL encoding.
          var endpoint = "Config/ResetState/" + resetSaaSDBToThisState.LanvilorID.ToString() + "?Id=" +
            resetSaaSDBToThisState.LanvilorID.ToString() +
            "&Scenario1up=" +
            resetSaaSDBToThisState.Scenario1up.ToString() +
          "&ExtraData=" + resetSaaSDBToThisState.ExtraData;

          var result = await Client.PostAsync(endpoint, contentToPost);
          if (result.IsSuccessStatusCode)
          {
            App.Database.IncrementSuccessfulSaaSCall();
          }
          else
          {
            await TimerManager.DelayAsync(500, 1500);
            endpoint += "&take2";
            // The retry gets freshly built content instead of resending the StringContent already
            // used.
            contentToPost = new StringContent(serializedPostData, Encoding.UTF8, EncodedMediaType);
            result = await Client.PostAsync(endpoint, contentToPost);

            if (result.IsSuccessStatusCode)
            {
              App.Database.IncrementSuccessfulSaaSCall();
            }
            else
            {
              App.Database.IncrementFailedSaaSCall();
            }
          }
        }


        /// <summary>
        /// Makes the same request with the same single retry as ConfigResetState, but returns the
        /// final response, wrapped as succeeded or failed, so the caller can inspect it.
        /// </summary>
        public static async Task<ApiResponse<HttpResponseMessage>> SendSaaSPatientIDFnPHEStartState(NewStateDTO resetSaaSDBToThisState)
        {
          var Client = SaaSWebServicesHttpClient;

          AddAPIAuthHeaders(Client.DefaultRequestHeaders);

          var serializedPostData = JsonConvert.SerializeObject(resetSaaSDBToThisState);
          var contentToPost = new StringContent(serializedPostData, Encoding.UTF8, EncodedMediaType);

          var endpoint = "Config/ResetState/" + resetSaaSDBToThisState.LanvilorID.ToString() + "?Id=" +
            resetSaaSDBToThisState.LanvilorID.ToString() +
            "&Scenario1up=" +
            resetSaaSDBToThisState.Scenario1up.ToString() +
          "&ExtraData=" + resetSaaSDBToThisState.ExtraData;

          var result = await Client.PostAsync(endpoint, contentToPost);
          if (!result.IsSuccessStatusCode)
          {
            await TimerManager.DelayAsync(500, 1500);
            endpoint += "&take2";
            contentToPost = new StringContent(serializedPostData, Encoding.UTF8, EncodedMediaType);
            result = await Client.PostAsync(endpoint, contentToPost);
          }

          if (result.IsSuccessStatusCode)
          {
            App.Database.IncrementSuccessfulSaaSCall();
            return ApiResponse<HttpResponseMessage>.Succeeded(result);
          }

          App.Database.IncrementFailedSaaSCall();
          return ApiResponse<HttpResponseMessage>.Failed(result);
        }

        /// <summary>
        /// Posts a PHE for dosing and returns the parsed result on success. Forbidden or
        /// Unauthorized returns null, any other failed status returns a result with getDoseStatus
        /// "DOSE_ERROR", and an exception counts a failure and returns null; so null means rejected
        /// credentials or no answer, not a dose error.
        /// </summary>
        public static async Task<PheResultDTO> GetUpdateDosage(PheDTOSaaS pheDto)
        {
            var Client = SaaSWebServicesHttpClient;

            AddAPIAuthHeaders(Client.DefaultRequestHeaders);
            try
            {
                var endpoint = UpdateDosageEndpoint;
                var serializedPostData = JsonConvert.SerializeObject(pheDto);
                var contentToPost = new StringContent(serializedPostData, Encoding.UTF8, EncodedMediaType);
                var url = endpoint + "?Id=" + App.Database.GetUserDemographic().LanvilorID.ToString();
                var response = Client.PostAsync(url, contentToPost).GetAwaiter().GetResult();

                if (response.IsSuccessStatusCode)
                {
                    App.Database.IncrementSuccessfulSaaSCall();
                    var serializedDto = await response.Content.ReadAsStringAsync();
                    var dto = JsonConvert.DeserializeObject<PheResultDTO>(serializedDto);
                    return dto;
                }
                else
                {
                    App.Database.IncrementFailedSaaSCall();
                    if (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.Unauthorized)
                    {//license key unauthorized, cant get dto
                        return null;
                    }
                    //for some reason, the SAAS UpdateDose dosage event doesnt respond 200OK, but we need to know about it:
                    var serializedErro = await response.Content.ReadAsStringAsync();
                    var dto = JsonConvert.DeserializeObject<SaaSError>(serializedErro);
                    // The error body is parsed into SaaSError before the fixed DOSE_ERROR result
                    // is returned; a body that fails to parse throws into the catch below, and the
                    // call yields null instead.
                    return new PheResultDTO() { getDoseStatus = "DOSE_ERROR" };
                }
            }
            catch
            {
              App.Database.IncrementFailedSaaSCall();
            }

            return null;
        }

        /// <summary>
        /// returns true upon 'success' (reaching the server and getting back a success code as appropriate for the given API end point)
        /// returns false upon 'failure'
        /// </summary>
        public static async Task<bool> AttemptPostIDF(IdfDTOSaaS idfDto)
        {
            // Counts the outcome itself and returns the success flag, with no retry; an exception
            // counts a failure and returns false.
            var Client = SaaSWebServicesHttpClient;
            AddAPIAuthHeaders(Client.DefaultRequestHeaders);

            try
            {
                var serializedPostData = JsonConvert.SerializeObject(idfDto);
                var endpoint = PostIDFEndpoint;

                var contentToPost = new StringContent(serializedPostData, Encoding.UTF8, EncodedMediaType);
                var url = endpoint + "?Id="+App.Database.GetUserDemographic().LanvilorID.ToString();
                var response = await Client.PostAsync(url, contentToPost);

                if (response.IsSuccessStatusCode)
                {
                  App.Database.IncrementSuccessfulSaaSCall();
                }
                else
                {
                  App.Database.IncrementFailedSaaSCall();
                }

                return response.IsSuccessStatusCode;
            }
            catch
            {
              App.Database.IncrementFailedSaaSCall();
            }

            return false;
        }


        /// <summary>
        /// returns APIInfoDTO upon 'success' (reaching the server and getting back a success code)
        /// returns null upon 'failure'
        /// </summary>
        public static async Task<APIInfoDTO> AttemptGetApiInfo()
        {
          // Gets API info with the user ID as the query. A failed status is retried once after a
          // delay with "&take2", and only the final outcome is counted. Any exception, including
          // one from a null demographic record or from JSON parsing, counts a failure and returns
          // null.
          var Client = SaaSWebServicesHttpClient;
          AddAPIAuthHeaders(Client.DefaultRequestHeaders);

          try
          {
            var endpoint = GetApiInfoEndpoint + "?Id=" + App.Database.GetUserDemographic().LanvilorID.ToString();
            var response = await Client.GetAsync(endpoint);
            if (response.IsSuccessStatusCode)
            {
              App.Database.IncrementSuccessfulSaaSCall();
              var serializedDto = await response.Content.ReadAsStringAsync();
              var dto = JsonConvert.DeserializeObject<APIInfoDTO>(serializedDto);
              return dto;
            }
            else
            {
              await TimerManager.DelayAsync(500, 1500);
              endpoint += "&take2";
              response = await Client.GetAsync(endpoint);
              if (response.IsSuccessStatusCode)
              {
                App.Database.IncrementSuccessfulSaaSCall();
                var serializedDto = await response.Content.ReadAsStringAsync();
                var dto = JsonConvert.DeserializeObject<APIInfoDTO>(serializedDto);
                return dto;
              }
              else
              {
                App.Database.IncrementFailedSaaSCall();
                return null;
              }
            }
          }
          catch
          {
            App.Database.IncrementFailedSaaSCall();
          }

          return null;
        }

        /// <summary>
        /// Adds each header only when it is absent, so a second call on the same client adds
        /// nothing. The Authorization value uses the Basic scheme with the Base64 of the UTF-8
        /// bytes of the license key, the confirmation code, a colon and the shared SaaS user ID,
        /// joined in that order.
        /// </summary>
        private static void AddAPIAuthHeaders(HttpRequestHeaders headers)
        {
          string appFingerprintAsString = App.AppFingerprint.ToString();

          if (!headers.Contains(APIKeyHeaderKey))
          {
            headers.Add(APIKeyHeaderKey, APIKey);
          }
          if (!headers.Contains(VersionInfoHeaderKey))
          {
            headers.Add(VersionInfoHeaderKey, VersionInfo);
          }
          if (!headers.Contains(AppFingerprintHeaderKey))
          {
            headers.Add(AppFingerprintHeaderKey, appFingerprintAsString);
          }

          if (headers.Authorization == null)
          {
            // SAAS Auth = concat(license key, confirmation code, ":", sharableUniqueIDForSAASUser) then Base64 encode
            string authString = App.LicenseKey + App.ConfirmationCode + ":" + App.SharableUniqueIDForSAASUser;
            string authStringBase64Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(authString));

            headers.Authorization = new AuthenticationHeaderValue(AuthenticationHeaderValueScheme, authStringBase64Encoded);
          }
        }


        /// <summary>
        /// returns success if all IDFs are on server, failure otherwise
        /// </summary>
        public static async Task<ApiResponse> SyncIDFsFromPhoneToSAAS()
        {
            // When the titration location is not InCloud, nothing is sent and success is returned.
            if (App.Database.GetUserDemographic().TitrationLocation == TitrationLocation.InCloud)
            {
                var unsyncedIDFs = App.Database.GetUnsyncedSaaSIDFs();
                // IDFs are handled in the order GetUnsyncedSaaSIDFs returns them; the first failed
                // post stops the loop and returns failure, leaving that IDF and any later ones
                // unsynced.
                foreach (var idf in unsyncedIDFs)
                {
                    var unsyncedPHEs = App.Database.GetUnsyncedPHEs();

                    foreach (var pheOld in unsyncedPHEs)
                    {
                        if (pheOld.Timestamp < idf.Timestamp)
                        {
                            return ApiResponse.Succeeded(); //a PHE (E5+) was sent before the IDF, but it hasnt gone through processing yet
                                                            //   (on either local titration or from saas Update_Dosage responding), so we wait to sync particular IDFs
                                                            //   until we know we are "done" with previous PHEs
                        }
                    }

                    var idfDto = new IdfDTOSaaS
                    {
                        BreakfastCarbRatio = idf.BreakfastCarbRatio,
                        BreakfastDose = idf.BreakfastDose,
                        CorrectionFactor = idf.CorrectionFactor,
                        DinnerCarbRatio = idf.DinnerCarbRatio,
                        DinnerDose = idf.DinnerDose,
                        IsExternalIdf = idf.IsExternalIdf,
                        IsFullUpdate = idf.IsFullUpdate,
                        IsIgnoreMe = idf.IsIgnoreMe,
                        LongActingDose = idf.LongActingDose,
                        LongActingDrugType = idf.LongActingInsulinDrugType,
                       
                        LunchCarbRatio = idf.LunchCarbRatio,
                        LunchDose = idf.LunchDose,
                        PreMixedDrugType = idf.PremixedInsulinDrugType,
                        Regimen = (int)idf.Regimen,
                        ShortActingInsulinDrugType = idf.ShortActingInsulinDrugType,
                        Timestamp = idf.Timestamp
                    };

                    // On success the IDF gets SyncedToServerSaaSUTC set to now and is saved. The
                    // counters are incremented here as well as inside AttemptPostIDF.
                    var result = await AttemptPostIDF(idfDto);
                    if (result)
                    {
                        App.Database.IncrementSuccessfulSaaSCall();
                        idf.SyncedToServerSaaSUTC = DateTime.UtcNow;
                        App.Database.UpdateIDF(idf);
                    }
                    else
                    {
                        App.Database.IncrementFailedSaaSCall();
                        return ApiResponse.Failed();
                    }
                }
            }
            return ApiResponse.Succeeded();
        }
    }
}
