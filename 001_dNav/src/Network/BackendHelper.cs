using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using dNav.Common;
using dNav.Common.Models;
using Newtonsoft.Json;
using dNav.Interfaces;
using Xamarin.Forms;
using dNav.Database;

namespace dNav.Network
{
    public static class BackendHelper
    {
        private static string _wsAPI = "";

        private static readonly string EncodedMediaType = "application/json";
        private static readonly string UNKNOWN_API_KEY = "bogus value";
        private static string _apikey = UNKNOWN_API_KEY;

        private static readonly HttpClientHandler _sharedHandler = new HttpClientHandler { UseCookies = false };

        private const string APIKeyHeaderKey = "x-api-key";
        private const string VersionInfoHeaderKey = "x-app-version";
        private const string AppFingerprintHeaderKey = "x-app-fingerprint";
        private const string AuthenticationHeaderValueScheme = "Basic";

        /* New namespace Scenario Endpoints */
        private static readonly string PostScenarioResultParametrizedEndpoint = "scenarios/{0}/run/{1}/result";
        private static readonly string PostRunScenarioResultParametrizedEndpoint = "scenarios/run/{0}/finish";
        private static readonly string PostRunScenarioConfigParametrizedEndpoint = "scenarios/run/{0}/config";

        /* -- End points -- */
        static private readonly string InstallEndpoint = "users/install?AppFingerprint={0}&HostPhoneEnvironment={1}";

        static private readonly string GetUsersNewPrescriptionParametrizedEndpoint = "users/{0}/prescription/new";
        static private readonly string GetScenariosOfLevelParametrizedEndpoint = "scenarios/level/{0}";
        static private readonly string GetDemoRunScenariosByUserParametrizedEndpoint = "scenarios/user/{0}";

        static private readonly string GetUserPrescriptionEndpoint = "users/{0}/prescription";
        static private readonly string PostUserPrescriptionEndpoint = "users/{0}/prescription/{1}";

        static private readonly string GetUsersGlucoseHistoryParametrizedEndpoint = "users/{0}/glucose";
        static private readonly string PostUserGlucoseEndpoint = "users/{0}/glucose";

        static private readonly string PostUserPushedBGAlreadyHandledEndpoint = "users/{0}/pushedBGAlreadyHandled2";
        static private readonly string UserDemographicEndpoint = "users/{0}";
        static private readonly string HeartbeatEndpoint = "users/{0}/Heartbeat/{1}/{2}/{3}/{4}/GMT{5}GMT";
        static private readonly string PostDebugDumpOfDBEndpoint = "users/{0}/DebugDumpDB/{1}";
        static private readonly string RegisterDeviceEndpoint = "users/{0}/device/register";
        static private readonly string GetPINResetEndpoint = "users/{0}/pinreset";   //  GET
        static private readonly string PostPINResetClearEndpoint = "users/{0}/pinreset"; //  POST (not delete)

        /// <summary>
        /// This presumably is 1to1 on the app as the HttpClient class handles some
        /// resource consumption efficiencies.
        /// Get's the WS parameters from the local database
        /// </summary>
        private static HttpClient WebServicesHttpClient
        {
            get
            {
                // The base address is looked up once and cached in _wsAPI. While the database or
                // its endpoint config is missing, the lookup is repeated on every access and the
                // fallback address is used.
                if (string.IsNullOrEmpty(_wsAPI))
                {
                    var dBInstance = dNavDatabase.GetDatabaseInstance();
                    if (dBInstance != null)
                    {
                        var epConfig = dBInstance.GetWebServiceEndpointsConfig();
                        if (epConfig != null)
                        {
                            _wsAPI = epConfig.BackendWebServiceAPI ?? "";
                        }
                    }
                }

                // A new HttpClient is created on every access, so DefaultRequestHeaders starts
                // empty each time. That is why every caller adds its headers again straight after
                // getting the client.
                var baseAddressToUse = string.IsNullOrEmpty(_wsAPI) ? "https://bogus.backend.example/api/" : _wsAPI;
                var client = new HttpClient(_sharedHandler, false)
                {
                    BaseAddress = new Uri(baseAddressToUse)
                };

                return client;
            }
        }

        private static string APIKey
        {
            get
            {
                // The sentinel value marks "not loaded yet". A null BackendAPIKey in the config
                // leaves the sentinel in place, so the database is queried again on the next
                // access and the sentinel is what gets sent as the key.
                if (_apikey == UNKNOWN_API_KEY)
                {
                    var dataBaseInstance = dNavDatabase.GetDatabaseInstance();
                    if (dataBaseInstance != null)
                    {
                        var epConfig = dataBaseInstance.GetWebServiceEndpointsConfig();
                        if (epConfig != null)
                        {
                            _apikey = epConfig.BackendAPIKey ?? UNKNOWN_API_KEY;
                        }
                    }
                }

                return _apikey;
            }
        }

        /// <summary>
        /// The header value has the form "Version:Build". It is resolved through DependencyService
        /// on every access, so an IAppVersion implementation must be registered before the first
        /// request.
        /// </summary>
        private static string VersionInfo
        {
            get
            {
                /* Get the Assembly version information to go into the http header's x-app-version field */
#pragma warning disable CS0618 // Type or member is obsolete
                var appInfo = DependencyService.Get<IAppVersion>(DependencyFetchTarget.GlobalInstance);
#pragma warning restore CS0618 // Type or member is obsolete

                /* For version info, we have a major.minor.build & then another independent build number.  MS does this so to:
                 *    Note: If a numeric token is positive and has a leading zero, the token isn't preserved.
                 *          For example, for the version 1.00, the value of this property returns 1.0.
                 * */
                return string.Format("{0}:{1}", appInfo.Version, appInfo.Build);
            }
        }

        /// <summary>
        /// Attempt to POST installation
        /// </summary>
        /// <param name="install"></param>
        /// <param name="AppFingerprint"></param>
        /// <param name="HostPhoneEnvironment"></param>
        /// <returns>HTTP 200 is a success, HTTP 423 is a violation.  All others indicate a fail - such as cannot establish communication with server</returns>
        public static async Task<ApiResponse<UserDTO>> AttemptPostInstallationAsync(InstallDTO install, long AppFingerprint, string HostPhoneEnvironment)
        {
            HttpClient client = WebServicesHttpClient;

            HttpRequestHeaders headers = client.DefaultRequestHeaders;
            string appFingerPrintValue = AppFingerprint.ToString();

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
                headers.Add(AppFingerprintHeaderKey, appFingerPrintValue);
            }

            // Basic auth value: InstallationKey and ConfirmationCode joined by ':' and
            // Base64-encoded as UTF-8. For example, "K:C" encodes to "Szpj".
            string licenseAndAccessCodesPair = install.InstallationKey + ":" + install.ConfirmationCode;
            string enc64ed = Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseAndAccessCodesPair));

            headers.Authorization = new AuthenticationHeaderValue(AuthenticationHeaderValueScheme, enc64ed);

            try
            {
                string jsonStr = JsonConvert.SerializeObject(install);
                string relativeURIString = string.Format(InstallEndpoint, AppFingerprint, HostPhoneEnvironment);

                HttpResponseMessage response =
                    await client.PostAsync(relativeURIString,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    var resultJSONStr = await response.Content.ReadAsStringAsync();
                    var user = JsonConvert.DeserializeObject<UserDTO>(resultJSONStr);
                    // DOB is relabelled as UTC without changing its ticks, so later time-zone
                    // conversions treat the value as UTC. A null body would throw here and fall
                    // through to Failed.
                    user.DOB = DateTime.SpecifyKind(user.DOB, DateTimeKind.Utc);

                    return ApiResponse<UserDTO>.Succeeded(user);
                }
            }
            catch
            {
                /* Somewhere in the rest call - failed.  Try again later. */
            }
            return ApiResponse<UserDTO>.Failed();
        }

        /// <summary>
        /// Attempt to POST installation
        /// </summary>
        /// <param name="install"></param>
        /// <param name="AppFingerprint"></param>
        /// <param name="HostPhoneEnvironment"></param>
        /// <param name="BaseURIStringToUse"></param>
        /// <param name="APIKeyToUse"></param>
        /// <returns>HTTP 200 is a success with additional trail endpoints, HTTP 423 is a violation.  All others indicate a fail - such as cannot establish communication with server</returns>
        public static async Task<ApiResponse<InstallSuccessDTO>> AttemptPostInstallationAsync(InstallDTO install, long AppFingerprint, string HostPhoneEnvironment, string BaseURIStringToUse, string APIKeyToUse)
        {
            HttpClient client = new HttpClient
            {
                BaseAddress = new Uri(BaseURIStringToUse)
            };

            HttpRequestHeaders headers = client.DefaultRequestHeaders;
            string appFingerPrintValue = AppFingerprint.ToString();

            if (!headers.Contains(APIKeyHeaderKey))
            {
                headers.Add(APIKeyHeaderKey, APIKeyToUse);
            }

            if (!headers.Contains(VersionInfoHeaderKey))
            {
                headers.Add(VersionInfoHeaderKey, VersionInfo);
            }

            if (!headers.Contains(AppFingerprintHeaderKey))
            {
                headers.Add(AppFingerprintHeaderKey, appFingerPrintValue);
            }

            string licenseAndAccessCodesPair = install.InstallationKey + ":" + install.ConfirmationCode;
            string enc64ed = Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseAndAccessCodesPair));

            headers.Authorization = new AuthenticationHeaderValue(AuthenticationHeaderValueScheme, enc64ed);

            try
            {
                string jsonStr = JsonConvert.SerializeObject(install);
                string relativeURIString = string.Format(InstallEndpoint, AppFingerprint, HostPhoneEnvironment);

                HttpResponseMessage response =
                    await client.PostAsync(relativeURIString,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    var resultJSONStr = await response.Content.ReadAsStringAsync();
                    var installSuccess = JsonConvert.DeserializeObject<InstallSuccessDTO>(resultJSONStr);
                    // A missing user in the response is tolerated here, and the result still
                    // counts as success.
                    if (installSuccess != null && installSuccess.AuthenticatedUserDTO != null)   // some unit tests do not even bother about User demographic information
                    {
                        installSuccess.AuthenticatedUserDTO.DOB = DateTime.SpecifyKind(installSuccess.AuthenticatedUserDTO.DOB, DateTimeKind.Utc);
                    }

                    return ApiResponse<InstallSuccessDTO>.Succeeded(installSuccess);
                }
            }
            catch
            {
                /* Somewhere in the rest call - failed.  Try again later. */
            }
            return ApiResponse<InstallSuccessDTO>.Failed();
        }

        /// <summary>
        ///     From Backend.
        ///  If Someone came up with logic to to push a prescription to the patient, we'll go here.
        /// </summary>
        /// <param name="lanvilorID"></param>
        /// <returns></returns>
        public static async Task<ApiResponse<PushPrescriptionDTO>> AttemptGetUserNewPrescriptionAsync(int lanvilorID)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parametrizedEndpoint = string.Format(GetUsersNewPrescriptionParametrizedEndpoint, lanvilorID);
                HttpResponseMessage response = await client.GetAsync(parametrizedEndpoint);
                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = await response.Content.ReadAsStringAsync();
                    var pushPrescriptionDTO = JsonConvert.DeserializeObject<PushPrescriptionDTO>(jsonStr);

                    return ApiResponse<PushPrescriptionDTO>.Succeeded(pushPrescriptionDTO);
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<PushPrescriptionDTO>.Failed();
        }

        /// <summary>
        /// This is a Demo for the Android version.
        /// Gets all Available Scenarios wrt a particular Scenario Level
        /// </summary>
        /// <param name="ofLevel">Level Of the Scenarios</param>
        /// <returns> API Response with list of scenario DTO </returns>
        public static async Task<ApiResponse<List<ScenarioDTO>>> GetDemoScenariosByLevelAsync(int ofLevel)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(GetScenariosOfLevelParametrizedEndpoint, ofLevel);
                HttpResponseMessage response = await client.GetAsync(parameterizedEndpoint);

                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = await response.Content.ReadAsStringAsync();
                    var AllScenario = JsonConvert.DeserializeObject<List<ScenarioDTO>>(jsonStr);

                    return ApiResponse<List<ScenarioDTO>>.Succeeded(AllScenario);
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<List<ScenarioDTO>>.Failed();
        }

        /// <summary>
        /// Gets the RunScenario assigned/assignable to a given lanvilorId 
        /// </summary>
        /// <param name="lanvilorId">Lanvilor Id of the user</param>
        /// <returns>API Response with the RunScenarioDTO</returns>
        public static async Task<ApiResponse<RunScenarioDTO>> GetDemoRunScenariosByUserAsync(int lanvilorId)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(GetDemoRunScenariosByUserParametrizedEndpoint, lanvilorId);
                HttpResponseMessage response = await client.GetAsync(parameterizedEndpoint);

                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<RunScenarioDTO>(jsonStr);

                    return ApiResponse<RunScenarioDTO>.Succeeded(result);
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<RunScenarioDTO>.Failed();
        }

        static public async Task<ApiResponse<List<PrescriptionDTO>>> AttemptGetUserPrescriptionHistoryAsync(int lanvilorID)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(GetUserPrescriptionEndpoint, lanvilorID);
                HttpResponseMessage response = await client.GetAsync(parameterizedEndpoint);

                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = await response.Content.ReadAsStringAsync();
                    var prescriptionList = JsonConvert.DeserializeObject<List<PrescriptionDTO>>(jsonStr);
                    // An empty prescription list is reported as Failed, not as an empty success,
                    // so callers cannot tell "none on the server" apart from a communication
                    // failure.
                    if (prescriptionList.Count > 0)
                    {
                        return ApiResponse<List<PrescriptionDTO>>.Succeeded(prescriptionList);
                    }
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<List<PrescriptionDTO>>.Failed();
        }

        static public async Task<ApiResponse> AttemptPostPrescriptionAsync(int lanvilorID, int prescriptionId,
            PushPrescriptionDTO prescription)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(PostUserPrescriptionEndpoint, lanvilorID, prescriptionId);
                string jsonStr = JsonConvert.SerializeObject(prescription);

                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse.Failed();
        }

        static public async Task<ApiResponse<List<GlucoseEventDTO>>> AttemptGetUserGlucoseAsync(int lanvilorID)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(GetUsersGlucoseHistoryParametrizedEndpoint, lanvilorID);
                HttpResponseMessage response = await client.GetAsync(parameterizedEndpoint);

                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = await response.Content.ReadAsStringAsync();
                    var glucoseList = JsonConvert.DeserializeObject<List<GlucoseEventDTO>>(jsonStr);

                    return ApiResponse<List<GlucoseEventDTO>>.Succeeded(glucoseList);
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<List<GlucoseEventDTO>>.Failed();
        }

        static public async Task<ApiResponse> AttemptPostUserGlucose(int lanvilorID, GlucoseEventDTO glucose)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(PostUserGlucoseEndpoint, lanvilorID);

                string jsonStr = JsonConvert.SerializeObject(glucose);
                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse.Failed();
        }

        static public async Task<ApiResponse> AttemptPostPushedBGAlreadyHandled(int lanvilorID, BGwithOptPHEDTO BGandMaybePHE)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(PostUserPushedBGAlreadyHandledEndpoint, lanvilorID);

                string jsonStr = JsonConvert.SerializeObject(BGandMaybePHE);
                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse.Failed();
        }

        /// <summary>
        /// This call is synchronous and blocks on .Result. On a thread with a synchronization
        /// context, such as the UI thread, it waits for the request to finish. Exceptions arrive
        /// wrapped in an AggregateException and are swallowed by the catch below.
        /// </summary>
        static public ApiResponse<UserDTO> AttemptGetUserDemographic(int lanvilorID)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(UserDemographicEndpoint, lanvilorID);
                HttpResponseMessage response = client.GetAsync(parameterizedEndpoint).Result;
                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = response.Content.ReadAsStringAsync().Result;
                    var user = JsonConvert.DeserializeObject<UserDTO>(jsonStr);
                    user.DOB = DateTime.SpecifyKind(user.DOB, DateTimeKind.Utc);

                    return ApiResponse<UserDTO>.Succeeded(user);
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<UserDTO>.Failed();
        }

        static public async Task<ApiResponse<HeartbeatDTO>> AttemptGetHeartbeatInfoAsync(int lanvilorID, int IntervalIndexCurrentlyIn, int CountAtInterval, string switchResult)
        {
            var client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                // An empty switch result is sent as "0" so the URI segment is never blank.
                if (string.IsNullOrEmpty(switchResult)) { switchResult = "0"; }

                /*  UTC timestamp for the moment - will need to clip off the last digit and change it to 0, so it can be important for the Optimizer algorithms */
                string timestampStr = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");

                // The app fingerprint is read from App at call time and placed in the path, in
                // addition to the header.
                string parameterizedEndpoint = string.Format(HeartbeatEndpoint,
                    lanvilorID, App.AppFingerprint, IntervalIndexCurrentlyIn, CountAtInterval, switchResult, timestampStr);

                HttpResponseMessage response = await client.GetAsync(parameterizedEndpoint);
                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = await response.Content.ReadAsStringAsync();
                    var heartbeatDTO = JsonConvert.DeserializeObject<HeartbeatDTO>(jsonStr);
                    if (heartbeatDTO != null && heartbeatDTO.userDTO != null)
                    {
                        heartbeatDTO.userDTO.DOB = DateTime.SpecifyKind(heartbeatDTO.userDTO.DOB, DateTimeKind.Utc);
                    }

                    return ApiResponse<HeartbeatDTO>.Succeeded(heartbeatDTO);
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<HeartbeatDTO>.Failed();
        }

        static public async Task<ApiResponse> AttemptPostDebugDumpDB(int lanvilorID, dNavDatabase.PhoneAppDatabaseDTO debugDumpDB)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(PostDebugDumpOfDBEndpoint, lanvilorID, App.AppFingerprint);

                // The whole database is serialized into one in-memory string before the request is
                // sent.
                string jsonStr = JsonConvert.SerializeObject(debugDumpDB);  //  takes a LOT of time

                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse.Failed();
        }

        static public async Task<ApiResponse> AttemptPostDeviceAsync(int lanvilorID, DeviceDTO device)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(RegisterDeviceEndpoint, lanvilorID);  /* formerly DevicePNPEndpoint - which only registered the token */

                string jsonStr = JsonConvert.SerializeObject(device);
                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse.Failed();
        }

        static public async Task<ApiResponse<bool>> AttemptGetPINResetStatusAsync(int lanvilorID)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(GetPINResetEndpoint, lanvilorID);
                HttpResponseMessage response = await client.GetAsync(parameterizedEndpoint);

                if (response.IsSuccessStatusCode)
                {
                    string jsonStr = await response.Content.ReadAsStringAsync();
                    bool resetToReturn = JsonConvert.DeserializeObject<bool>(jsonStr);

                    return ApiResponse<bool>.Succeeded(resetToReturn);
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<bool>.Failed();
        }

        static public async Task<ApiResponse> AttemptPostClearPINResetAsync(int lanvilorID)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(PostPINResetClearEndpoint, lanvilorID);
                // The body is the JSON literal true, and the clear is sent as a POST to the same
                // path that the GET reads.
                string jsonStr = JsonConvert.SerializeObject(true);

                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse.Failed();
        }

        /// <summary>
        /// New Namespace PostScenario
        /// Attempts to PostScenario
        /// </summary>
        /// <param name="scenarioID">ID of the scenario to be Posted</param>
        /// <param name="runScenario1up">The 1up counter for the time scenario was attempted</param>
        /// <param name="result">Result to be Posted</param>
        /// <returns>API Response containing ScenarioId</returns>
        public static async Task<ApiResponse<int>> PostScenarioResult(int scenarioID, int runScenario1up,
            ResultDTO result)
        {
            HttpClient Client = WebServicesHttpClient;
            AddAPIAuthHeaders(Client.DefaultRequestHeaders);

            string relativeURIString;
            string jsonStr;

            // The URI and body are built once before the loop, so a serialization failure returns
            // Failed without any network call. The scenarioID is still carried in the failed
            // response.
            try
            {
                relativeURIString = string.Format(PostScenarioResultParametrizedEndpoint, scenarioID,
                    runScenario1up);
                jsonStr = JsonConvert.SerializeObject(result);
            }
            catch (Exception)
            {
                return ApiResponse<int>.Failed(scenarioID);
            }

            // Retry schedule for transport failures only: the first attempt is immediate, then
            // waits of 2000, 10000 and 30000 ms, four sends in all and about 42 s of waiting at
            // most. After the fourth HttpRequestException the default branch sets -1 and the loop
            // ends with Failed.
            int retryAfterXms = 0; // Exponentially retry till connection time out
            while (retryAfterXms > -1)
            {
                try
                {
                    // Each attempt sends a new StringContent, as a sent one may be disposed. A
                    // non-success status code returns at once and is never retried; only a thrown
                    // exception leads to another attempt.
                    HttpResponseMessage response = await Client.PostAsync(relativeURIString,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));
                    if (response.IsSuccessStatusCode)
                    {
                        return ApiResponse<int>.Succeeded(scenarioID);
                    }
                    else
                    {
                        return ApiResponse<int>.Failed(scenarioID);
                    }
                }
                catch (Exception exception)
                {
                    // Only HttpRequestException is treated as retryable. Any other exception, such
                    // as a timeout's TaskCanceledException, sets -2, which ends the loop without a
                    // delay.
                    if (exception is HttpRequestException)
                    {
                        /* Exponential Backoff */
                        switch (retryAfterXms)
                        {
                            case 0:
                                retryAfterXms = 2000;
                                break;
                            case 2000:
                                retryAfterXms = 10000;
                                break;
                            case 10000:
                                retryAfterXms = 30000;
                                break;
                            default:
                                retryAfterXms = -1;
                                break;
                        }
                    }
                    else // Other types of exception
                    {
                        retryAfterXms = -2; // break out of the loop
                    }

                    // Negative values mean stop, so no delay happens when the loop is about to
                    // exit.
                    if (retryAfterXms > 0)
                    {
                        await Task.Delay(retryAfterXms);
                    }
                }
            }

            return ApiResponse<int>.Failed(scenarioID);
        }


        /// <summary>
        /// New Namespace PostRunScenario
        /// Attempts to PostRunScenario author the next run
        /// </summary>
        /// <param name="runScenario1up">The 1up counter for the time scenario was attempted</param>
        /// <returns>API Response</returns>
        public static async Task<ApiResponse> PostRunScenarioResult(int runScenario1up)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                // The finish call sends an empty JSON-typed body, since the run number travels in
                // the path.
                string parameterizedEndpoint = string.Format(PostRunScenarioResultParametrizedEndpoint, runScenario1up); ;
                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(string.Empty, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            // ApiResponse<int>.Failed() is returned through the non-generic ApiResponse return
            // type.
            return ApiResponse<int>.Failed();
        }

        /// <summary>
        /// New Namespace PostRunScenarioConfig
        /// Attempts to Update a specific config of a RunScenario
        /// </summary>
        /// <param name="runScenario1up">The 1up counter for the time scenario was attempted</param>
        /// <param name="config">Config to Update - This must contain the complete set of configs not just the one/s being updated</param>
        /// <returns>API Response</returns>
        public static async Task<ApiResponse> PostRunScenarioConfig(int runScenario1up, PhoneConfigDTO config)
        {
            HttpClient client = WebServicesHttpClient;
            AddAPIAuthHeaders(client.DefaultRequestHeaders);

            try
            {
                string parameterizedEndpoint = string.Format(PostRunScenarioConfigParametrizedEndpoint, runScenario1up);
                string jsonStr = JsonConvert.SerializeObject(config);

                HttpResponseMessage response =
                    await client.PostAsync(parameterizedEndpoint,
                        new StringContent(jsonStr, Encoding.UTF8, EncodedMediaType));

                if (response.IsSuccessStatusCode)
                {
                    return ApiResponse.Succeeded();
                }
            }
            catch
            {
                /* dang, somewhere in the http request - it failed.. Backend's problem.  Don't trouble
                        the UI thread with matters related to communication loss. */
            }

            return ApiResponse<int>.Failed();
        }

        /// <summary>
        /// API key and version headers are added only when missing. The fingerprint header is
        /// always replaced, so the current App.AppFingerprint is what gets sent. The Authorization
        /// header is set only if absent, from App.LicenseKey and App.ConfirmationCode.
        /// </summary>
        private static void AddAPIAuthHeaders(HttpRequestHeaders headers)
        {
            string appFingerPrintValue = App.AppFingerprint.ToString();

            if (!headers.Contains(APIKeyHeaderKey))
            {
                headers.Add(APIKeyHeaderKey, APIKey);
            }

            if (!headers.Contains(VersionInfoHeaderKey))
            {
                headers.Add(VersionInfoHeaderKey, VersionInfo);
            }

            /* App fingerprint is mutable (we had a sifter application periodically determine and change that over time).  But,
             * then DI code was changed to only set this when creating the singleton.  Thus, the backend never gets an updated
             * app fingerprint, and then we get "denial" because the user is reporting as a different user than the one the record is.
             * The fix is to always remove and then add back.  Technically, not the implied semantics of Contains, TryGetValue, nor Add.
             *
             * One would think we'd call Remove, test the result, and then Add, by that's multiple searches,
             * and I'm not sure it's worth another search here.
             */
            if (headers.Contains(AppFingerprintHeaderKey))
            {
                headers.Remove(AppFingerprintHeaderKey);
            }

            // Add would throw if the name were already present, so the Remove above must run
            // first.
            headers.Add(AppFingerprintHeaderKey, appFingerPrintValue);

            // Because every client is new, this check is true on each call in practice. It still
            // keeps an Authorization header that was already set from being overwritten.
            if (headers.Authorization == null)
            {
                string licenseAndAccessCodesPair = App.LicenseKey + ":" + App.ConfirmationCode;
                string enc64ed = Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseAndAccessCodesPair));

                headers.Authorization = new AuthenticationHeaderValue(AuthenticationHeaderValueScheme, enc64ed);
            }
        }
    }
}
