using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
    /// <summary>Request body of GetServiceCenters; ProductNameOID and Radius are left out while 0.</summary>
    [DataContract]
    public class ServiceCentersParameters
    {
        /// <summary>
        /// Every string member is always sent, as null when unset.
        /// </summary>
        [DataMember]
        public string UseCase { get; set; }

        [DataMember]
        public string DateTime { get; set; }

        [DataMember]
        public string Offset { get; set; }

        [DataMember]
        public string CountryCd { get; set; }

        [DataMember]
        public string Language { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string FilterValueCdgroup { get; set; }

        [DataMember]
        public string ProductLine { get; set; }

        /// <summary>
        /// With EmitDefaultValue false a 0 is dropped from the body, so sending 0 is the same as
        /// giving no value.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int ProductNameOID { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public int Radius { get; set; }
    }
}
