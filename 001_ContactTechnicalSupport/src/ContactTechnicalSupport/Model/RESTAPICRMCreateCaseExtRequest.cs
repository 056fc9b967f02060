namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// To be integrated to CRM createCase object, howerver support Request body/Response body Json
    /// </summary>
    public class RESTAPICRMCreateCaseExtRequest
    {
        /// <summary>
        /// Request body combining account and case data.
        /// </summary>
        public Account Account { get; set; }

        public CaseExchange CaseExchange { get; set; }
    }
}
