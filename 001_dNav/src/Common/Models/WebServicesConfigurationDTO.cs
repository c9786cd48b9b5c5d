namespace dNav.Common.Models
{
    /// <summary>
    /// One configuration from the global registry: the backend and SaaS endpoints a licence is
    /// installed against, and the texts the installation page shows for it.
    /// </summary>
    public class WebServicesConfigurationDTO
    {
        public enum ENV
        {
            DEV = 1,
            STAGE = 2,
            PROD = 3
        }

        public int WebServicesConfiguration1up { get; set; }
        public ENV DevStageProd { get; set; }
        public int DisplayOrder { get; set; }
        public string DisplayName { get; set; }
        public string UDISuffix { get; set; }
        public string BackendWebServiceAPI { get; set; }
        public string SaaSWebServiceAPI { get; set; }
        public string BackendAPIKey { get; set; }
        public string SaaSAPIKey { get; set; }
        public string DetailsText { get; set; }
        public string SelectConfigLabelText { get; set; }
        public string LicCodeLabelText { get; set; }
        public string ConfKeyLabelText { get; set; }
        public string LicenseIsNotActiveText { get; set; }
        public string ErrorRegisteringTryAgainText { get; set; }
        public string SuccessAndWelcomeText { get; set; }
        public string CouldNotReachEndpointText { get; set; }
        public string ErrorTryingToRegisterText { get; set; }
        public string RegisterButtonText { get; set; }
    }
}
