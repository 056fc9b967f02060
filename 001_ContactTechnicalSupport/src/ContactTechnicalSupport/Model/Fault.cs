/*
 * Holds an error result made of origin, return code, status text and debug details.
 */
using System.Net.Cache;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace ContactTechnicalSupport.Model
{
    public class Fault
    {
        /// <summary>
        /// Leaves every property null.
        /// </summary>
        public Fault() { }

        /// <summary>
        /// Every parameter defaults to null, so new Fault(returnCode: "500") sets only ReturnCode;
        /// a call with no arguments binds to the parameterless constructor instead.
        /// </summary>
        public Fault(
              string origin = null
            , string returnCode = null
            , string statusText = null
            , string debugMessage = null
            , string debugStackTrace = null)
        {
            this.Origin = origin;
            this.ReturnCode = returnCode;
            this.StatusText = statusText;
            this.DebugMessage = debugMessage;
            this.DebugStackTrace = debugStackTrace;

        }

        [DataMemberAttribute(Name = "Origin")]
        public string Origin { get; set; }

        [DataMemberAttribute(Name = "ReturnCode")]
        public string ReturnCode { get; set; }

        [DataMemberAttribute(Name = "StatusText")]
        public string StatusText { get; set; }

        [DataMemberAttribute(Name = "DebugMessage")]
        public string DebugMessage { get; set; }

        [DataMemberAttribute(Name = "DebugStackTrace")]
        public string DebugStackTrace { get; set; }
    }
}
