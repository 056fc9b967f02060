using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace IXVEVO.SupportFramework.HPSFReporting
{
    /// <summary>
    /// Usage reports of the framework's programs, handed to the CEE uploader (HPCEE.exe, 003): each
    /// report is a file &lt;crc32 of its bytes&gt;.cee in the repository of the uploader's "HPSF" client,
    /// %USERPROFILE%\AppData\Roaming\mellador\HP Support Framework\cee, holding
    /// &lt;cee&gt;&lt;payload&gt;&lt;report type=".." country=".."&gt;&lt;p t="a" i="0"&gt;value&lt;/p&gt;...&lt;/report&gt;&lt;/payload&gt;&lt;/cee&gt;.
    /// </summary>
    public class Reporting
    {
        const string Repository = @"%USERPROFILE%\AppData\Roaming\mellador\HP Support Framework\cee";
        string sendError = "";

        /// <summary>1 when the user joined the improvement program (CommonApplicationData\MellaDor\HP Ceement\CIP.ini reads 1), else 0.</summary>
        public int getCIP()
        {
            try
            {
                string file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\HP Ceement\CIP.ini";
                return File.Exists(file) && File.ReadAllText(file, Encoding.UTF8).Trim() == "1" ? 1 : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>The report for the user's country (HKLM ...\HPActiveSupport\HPSF "Country").</summary>
        public int sendReport(ApplicationData data, int type)
        {
            return sendReportForCountry(data, type, SupportAssistantCommon.HPSFCountry);
        }

        /// <summary>0 when the report was stored, else -1 with the reason in getSendError.</summary>
        public int sendReportForCountry(ApplicationData data, int type, string country)
        {
            return Store(new XElement("report", new XAttribute("type", type), new XAttribute("country", country ?? ""),
                data.Properties.Select(p => new XElement("p", new XAttribute("t", p.Type ?? ""), new XAttribute("i", p.Index), p.Value ?? ""))));
        }

        /// <summary>A support session's report (contact, problem, counts, duration).</summary>
        public int sendReport(GetAssistData data)
        {
            return Store(new XElement("report", new XAttribute("type", "assist"), new XAttribute("country", SupportAssistantCommon.HPSFCountry),
                new XElement("Contact", data.Contact), new XElement("Problem", data.Problem), new XElement("NewRequest", data.NewRequest),
                new XElement("Analysis", data.Analysis), new XElement("Duration", data.Duration)));
        }

        /// <summary>Why the last report was not stored; "" when it was.</summary>
        public string getSendError()
        {
            return sendError;
        }

        int Store(XElement report)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(new XElement("cee", new XElement("payload", report)).ToString(SaveOptions.DisableFormatting));
                string folder = Environment.ExpandEnvironmentVariables(Repository);
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, Crc32(bytes) + ".cee"), bytes);
                sendError = "";
                return 0;
            }
            catch (Exception e)
            {
                sendError = e.Message;
                return -1;
            }
        }

        static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
