/*
 * Carries a list of Fault items alongside a CaseExchange.
 */
using System.Collections.Generic;

namespace ContactTechnicalSupport.Model
{
    public class RESTAPICRMCreateCaseExtResponse
    {
        public IList<Fault> FaultItemList { get; set; }

        public CaseExchange CaseExchange { get; set; }
    }
}
