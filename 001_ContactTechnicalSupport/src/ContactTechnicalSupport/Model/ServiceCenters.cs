using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
    /// <summary>
    /// The service-center search reply (GetServiceCenters): the centers near the address, the unit
    /// of their distances and the point the map centers on. Names match the JSON keys.
    /// </summary>
    [DataContract]
    public class ServiceCenters
    {
        /// <summary>
        /// No Name is given on any DataMember, so these lowercase property names are the JSON keys
        /// and must not be renamed.
        /// </summary>
        [DataMember]
        public string errorDesc { get; set; }
        [DataMember]
        public string unitDesc { get; set; }
        /// <summary>
        /// latitude and longitude here are where the map centers, not the position of any one
        /// center.
        /// </summary>
        [DataMember]
        public double latitude { get; set; }
        [DataMember]
        public double longitude { get; set; }
        /// <summary>
        /// Null when the reply has no serviceCenters key; check before counting.
        /// </summary>
        [DataMember]
        public List<ServiceCenter> serviceCenters { get; set; }
    }

    /// <summary>
    /// One center of the reply; as in ServiceCenters, its property names are its JSON keys.
    /// </summary>
    [DataContract]
    public class ServiceCenter
    {
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string note { get; set; }
        [DataMember]
        public string street1 { get; set; }
        [DataMember]
        public string street2 { get; set; }
        [DataMember]
        public string city { get; set; }
        [DataMember]
        public string zipCd { get; set; }
        [DataMember]
        public string state { get; set; }
        [DataMember]
        public string countryCd { get; set; }
        [DataMember]
        public string country { get; set; }
        [DataMember]
        public double latitude { get; set; }
        [DataMember]
        public double longitude { get; set; }
        /// <summary>
        /// In the unit the reply's unitDesc gives.
        /// </summary>
        [DataMember]
        public double distance { get; set; }
        [DataMember]
        public string phone { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public string email { get; set; }
        [DataMember]
        public string whDesc { get; set; }
    }
}
