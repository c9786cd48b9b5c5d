/*
 * Talks to the global registry and to a chosen backend before the app is registered.
 * AttemptGetGlobalRegistryListOfWebserviceEndpoints posts this app and device info and gets back
 * the list of web service configurations to choose from.
 * AttemptLicKeyConfCdAgainstGetHeartbeatInfoAsync then calls the heartbeat route of one chosen
 * config with a license key and confirmation code, using that config's base URL and API key. Both
 * methods build their own HttpClient and turn a failed status or any exception into a failed
 * ApiResponse.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Lanvilor.dNav.Algolib.CalcDose;
using Lanvilor.dNav.Algolib.UpdateDosage;
using Newtonsoft.Json;
using dNav.Common;
using dNav.Interfaces;
using dNav.Common.Models;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace dNav.Network
{
    internal class WebServicesConfigHelper
    {                
        private static readonly string EncodedMediaType = "application/json";

        /// <summary>
        /// DNAV_GLOBAL_REGISTRY, where it is set, points the registry at another server (such as one
        /// on this machine); otherwise the fixed URL is used.
        /// </summary>
        private static readonly string GlobalRegistryEndpoint = Environment.GetEnvironmentVariable("DNAV_GLOBAL_REGISTRY") ?? "https://globalregistry.example/ServiceRegistry/api/";
        private static readonly string GlobalRegistryMethod = "ServiceRegistry/GetList";
        
        /// <summary>
        /// Route template with five placeholders: the user ID, the app fingerprint, then the three
        /// fixed values set in the heartbeat check.
        /// </summary>
        private static readonly string copyofHeartbeatEndpoint = "users/{0}/Heartbeat/{1}/{2}/{3}/{4}"; // 5 args

        //add x-api-key: and x-app-version: ('included but not required') and authorization: headers
        private const string APIKeyHeaderKey = "x-api-key";
        private const string VersionInfoHeaderKey = "x-app-version";
        //-----> warning ***** if you change the name here, update iOS implementation 
        // since it directly uses the name 
        private const string AppFingerprintHeaderKey = "x-app-fingerprint";
        private const string AuthenticationHeaderValueScheme = "Basic";
        private const string APIValueForGlobalRegistry = "<GLOBAL_REGISTRY_API_KEY>";

        /// <summary>
        /// Sends only the registry key and version headers, with no fingerprint and no
        /// Authorization. The request is waited on synchronously through Result, and a non-success
        /// status falls through to Failed without reading the body.
        /// </summary>
        public static async Task<ApiResponse<List<WebServicesConfigurationDTO>>> AttemptGetGlobalRegistryListOfWebserviceEndpoints()
        {
            HttpClient client = new HttpClient
            {
                BaseAddress = new Uri(GlobalRegistryEndpoint)
            };

            var appVersion = DependencyService.Get<IAppVersion>();

            string M_m_rev = $"{appVersion.Version}:{appVersion.Build}";

            client.DefaultRequestHeaders.Add(APIKeyHeaderKey, APIValueForGlobalRegistry);
            client.DefaultRequestHeaders.Add(VersionInfoHeaderKey, M_m_rev);

            AppAndDeviceInfoDTO myInfo = new AppAndDeviceInfoDTO();
            string postData = JsonConvert.SerializeObject(myInfo);

            try
            {
                HttpResponseMessage response = client.PostAsync(GlobalRegistryMethod, new StringContent(postData, Encoding.UTF8, EncodedMediaType)).Result;

                if (response.IsSuccessStatusCode)
                {
                    string theJsonContent = await response.Content.ReadAsStringAsync();
                    List<WebServicesConfigurationDTO> listFromServer = JsonConvert.DeserializeObject<List<WebServicesConfigurationDTO>>(theJsonContent);
                    //found it necessary to have this transformation of 'word bits' e.g. 'ConfirmaitonCode' to '"n"Confirmation".n"Code' here, due to the way the backend (Angular CLI ng build tool)
                    //escapes \n the moment it gets it and turns the two chars '\''n' into 3 chars '\'<backslash><backslashn'.
                    //some info on that encoding here: https://msdn.microsoft.com/en-us/library/e7f5w7h0(v=vs.110).aspx

                    foreach (WebServicesConfigurationDTO config in listFromServer)
                    {
                        // Turns each two-character backslash-n in the label texts into a real
                        // newline, so "Enter\ncode" as sent becomes two lines. A null label throws
                        // here, and the catch turns that into a failed response for the whole
                        // list.
                        config.SelectConfigLabelText = config.SelectConfigLabelText.Replace("\\n", "\n");
                        config.LicCodeLabelText = config.LicCodeLabelText.Replace("\\n", "\n");
                        config.ConfKeyLabelText = config.ConfKeyLabelText.Replace("\\n", "\n");
                        config.LicenseIsNotActiveText = config.LicenseIsNotActiveText.Replace("\\n", "\n");
                        config.ErrorRegisteringTryAgainText = config.ErrorRegisteringTryAgainText.Replace("\\n", "\n");
                        config.SuccessAndWelcomeText = config.SuccessAndWelcomeText.Replace("\\n", "\n");
                        config.CouldNotReachEndpointText = config.CouldNotReachEndpointText.Replace("\\n", "\n");
                        config.ErrorTryingToRegisterText = config.ErrorTryingToRegisterText.Replace("\\n", "\n");
                    }

                    return ApiResponse<List<WebServicesConfigurationDTO>>.Succeeded(listFromServer);
                }
            }
            catch
            {
            }

            return ApiResponse<List<WebServicesConfigurationDTO>>.Failed();
        }




        /// <summary>
        /// Checks a license key and confirmation code against one config's heartbeat route and
        /// returns the parsed HeartbeatDTO on success. Example: ID 42 and fingerprint 7 give
        /// "users/42/Heartbeat/7/987/654/" followed by fakeEKey.
        /// </summary>
        public static async Task<ApiResponse<HeartbeatDTO>> AttemptLicKeyConfCdAgainstGetHeartbeatInfoAsync(int lanvilorID, string licKey, string confCode,
            long appFp, WebServicesConfigurationDTO config)
        {            
            int fakePin = 987;
            int fakeConfCode = 654;
            string fakeEKey = "";

            HttpClient client = new HttpClient
            {
                BaseAddress = new Uri(config.BackendWebServiceAPI)
            };

            AddAPIAuthHeaders(client.DefaultRequestHeaders, licKey, confCode, appFp.ToString(), config.BackendAPIKey);

            try
            {                
                string meth = String.Format(copyofHeartbeatEndpoint, lanvilorID, appFp, fakePin, fakeConfCode, fakeEKey);
                HttpResponseMessage response = client.GetAsync(meth).Result;

                if (response.IsSuccessStatusCode)
                {
                    string theJsonContent = await response.Content.ReadAsStringAsync();
                    var h = JsonConvert.DeserializeObject<HeartbeatDTO>(theJsonContent);
                    if ((h != null) && (h.userDTO != null))
                    {
                        // SpecifyKind only relabels DOB as UTC; the clock value stays as it was
                        // parsed.
                        h.userDTO.DOB = DateTime.SpecifyKind(h.userDTO.DOB, DateTimeKind.Utc);
                    }

                    // A null DTO, or one without a userDTO, is still returned as succeeded.
                    return ApiResponse<HeartbeatDTO>.Succeeded(h);
                }
            }
            catch
            {
            }

            return ApiResponse<HeartbeatDTO>.Failed();
            
        }

        /// <summary>
        /// Adds headers without checking for existing ones, which works because each caller passes
        /// a fresh client. Authorization uses the Basic scheme with the Base64 of the UTF-8 bytes
        /// of licenseKey, a colon and confirmationCode; unlike the SaaS headers, it includes no
        /// shared user ID.
        /// </summary>
        private static void AddAPIAuthHeaders(HttpRequestHeaders headers, string licenseKey, string confirmationCode, string appFingerprintAsString, string apiKey)
        {
            var appVersion = DependencyService.Get<IAppVersion>();

            string M_m_rev = $"{appVersion.Version}:{appVersion.Build}";

            headers.Add(APIKeyHeaderKey, apiKey);
            headers.Add(VersionInfoHeaderKey, M_m_rev);
            headers.Add(AppFingerprintHeaderKey, appFingerprintAsString);

            if (headers.Authorization == null)
            {
                // Auth = concat(license key, ":", confirmation code) then Base64 encode
                string authString = licenseKey + ":" + confirmationCode;
                string authStringBase64Encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(authString));

                headers.Authorization = new AuthenticationHeaderValue(AuthenticationHeaderValueScheme, authStringBase64Encoded);
            }
        }

    }

}
