using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ContactTechnicalSupport.Model
{
  /// <summary>
  /// hold the Service Center Filter - to capture the Country latitide/longitude
  /// </summary>
  [DataContract]
  public class ServiceCenterFilters
  {
      /// <summary>
      /// Data contract for the service-center filter reply; property names must match the JSON
      /// keys, as they are bound with DataMember and no explicit names.
      /// </summary>
      [DataMember]
      public long sequence { get; set; }  //long
      [DataMember]
      public string requestStatus { get; set; }  //WS status of the operation (success or fail).
      [DataMember]
      public string errorDesc { get; set; }  //string Web service error description.
      [DataMember]
      public string unitDesc { get; set; }
      [DataMember]
      public double countryLatitude { get; set; }  //double
      [DataMember]
      public double countryLongitude { get; set; }  //double
      [DataMember]
      public List<Filter> filters { get; set; }  //array filter group
  }

  [DataContract]
  public class Filter
  {
      [DataMember]
      public string filterCd { get; set; } //string Filter Group Code.
      [DataMember]
      public int selMin { get; set; }  //int(0/1) Indicating if a group external filter that can be used to include/exclude service centers from the service center drop down (if selMin=0 => filter is optional) or with a select/cancel all box (if selminimum = 1 => filter is mandatory).
      [DataMember]
      public int selMax { get; set; }  //int(0/1) Determine whether a customer can select more than one filter value within a filter group (if selMax=1 => only one selection allowed, if selMax=0 => more than one selection is allowed).
      [DataMember]
      public string filterDesc { get; set; } //string The description of the filter group (custom filter page).
      [DataMember]
      public List<FilterValue> values { get; set; }  //array of filter values in the "filterCd" group
  }
  
  [DataContract]
  public class FilterValue
  {
      [DataMember]
      public string valueCd { get; set; } //string Filter value Code (inside the filter group).
      [DataMember]
      public string valueDesc { get; set; } //string Description of the filter l value.
      [DataMember]
      public int preSelected { get; set; }  //int(0/1) Determine if a specific value of a specific group is pre-selected in the UI by default – to be used for example to pre-select detected customer country in the drop down menu.

      /// <summary>
      /// There is no parameterless constructor; DataContract deserialization does not need one.
      /// </summary>
      public FilterValue(string valCd, string valDesc, int preSel)
      {
          this.valueCd = valCd;
          this.valueDesc = valDesc;
          this.preSelected = preSel;
      }
  }
}
