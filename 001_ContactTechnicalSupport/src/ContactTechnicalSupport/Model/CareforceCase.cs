/*
 * Data contract that carries a case's Id, CaseNumber, Estimated_Wait_Time and ReturnMessage, all
 * as strings, for DataContract serialization.
 */
using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
    [DataContract]
    public class CareforceCase
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string CaseNumber { get; set; }

        [DataMember]
        public string Estimated_Wait_Time { get; set; }

        [DataMember]
        public string ReturnMessage { get; set; }
    }
}
