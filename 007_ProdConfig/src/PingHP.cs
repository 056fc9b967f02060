using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ProductConfig
{
    /// <summary>
    /// The configuration report: an HTTP GET of the report page with the values in the query, as
    /// the online reports of the other programs are sent.
    /// </summary>
    static class PingHP
    {
        const string ReportUrl = "http://support.example/helpandsupport/HPSFProdConfig.html";

        /// <summary>
        /// Sends whether a printer location was updated, the battery capacities (Bc1, Bc2) and any
        /// further values; then, with closeChannel, closes the framework's service channel and
        /// tells so through isChannelClosed.
        /// </summary>
        public static void Ping(bool locationUpdated, ref bool isChannelClosed, IDictionary<string, string> values,
            Dictionary<string, CapacityInfo> batteryCapacity, bool closeChannel)
        {
            var query = new List<string> { "LocUpd=" + (locationUpdated ? "1" : "0") };
            if (batteryCapacity != null)
                query.AddRange(batteryCapacity.Values.Select((b, i) => "Bc" + (i + 1) + "=" + Uri.EscapeDataString(b.Capacity)));
            if (values != null)
                query.AddRange(values.Select(v => v.Key + "=" + Uri.EscapeDataString(v.Value)));
            string url = ReportUrl + "?" + string.Join("&", query) + "&end";

            try
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("PingHP: " + url, DebugLog.IndentType.None);
                WebRequest request = WebRequest.Create(url);
                request.Timeout = 10000;
                request.GetResponse().Close();
            }
            catch (Exception e)
            {
                // A 404 still means the request reached the server, which is all the report needs.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("PingHP: " + (e.Message.Contains("404") ? "sent" : "failed: " + e.Message), DebugLog.IndentType.None);
            }

            if (closeChannel)
            {
                string assemblyName = "IXVEVO.SupportFramework.ServiceManager";
                string typeName = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";
                DynamicInvoke.Invoke(assemblyName, typeName, "Close", null, DynamicInvoke.Invoke(assemblyName, typeName, "Instance"));
                isChannelClosed = true;
            }
        }
    }
}
