using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
    [DataContract]
    public class ServiceCenterFiltersParameters
    {
        [DataMember]
        public string UseCase { get; set; } //string Call type (Phone its useCase=ASK or Chat useCase=CONN)

        [DataMember]
        public string Language { get; set; } //string Language Code

        [DataMember]
        public string CountryCd { get; set; } //string ISO BCP 47 (http://en.wikipedia.org/wiki/IETF_language_tag) subset covering countries (sliced on 2 first characters). Basically uppercase derivative of  ISO3166(http://en.wikipedia.org/wiki/List_of_ISO_3166_country_codes)alpha-2.

        [DataMember]
        public string FilterCdGroup { get; set; } //string Filter Group desired to be included

        [DataMember]
        public string ProductLine { get; set; }
    }
}
