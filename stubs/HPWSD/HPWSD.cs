// Stand-in for the vendor's entitlement program HPWSD.exe (version 5, which 006 starts with
// "/u HPWC", and "/f <file>" for devices). It looks up each serial in the data file that
// STANDIN_WARRANTY_DATA names (format at the top of stubs/servers/warranty_server.py) and, as the
// program does, writes for each serial:
//  - the entitlement XML that 006's warrantyInfo parses, under
//    <local application data>/MellaDor/HP Support Framework/Warranty/: Entitlement.xml for this PC
//    (no /f), <serial>.xml for each "serial productnumber" line of the /f file;
//  - the warranty values WSD, WED, CED (yyyyMMdd) and MsgCodes in HKLM
//    Software\[WOW6432Node\]Velvito-Calmelix\HPActiveSupport\HPSF\Warranty (this PC) or its <serial> subkey.
// This PC's serial is the machine file's Win32_BIOS SerialNumber (STANDIN_MACHINE).
// A serial the data file doesn't hold gets an EIAError with ErrorID 214 (no entitlement found).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;

static class HPWSD
{
    static int Main(string[] args)
    {
        var data = XDocument.Load(Environment.GetEnvironmentVariable("STANDIN_WARRANTY_DATA"));
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MellaDor", "HP Support Framework", "Warranty");
        Directory.CreateDirectory(folder);
        int f = Array.IndexOf(args, "/f");
        if (f >= 0 && f + 1 < args.Length)
        {
            foreach (var line in File.ReadAllLines(args[f + 1]).Where(l => l.Trim().Length > 0))
            {
                string serial = line.Trim().Split(' ')[0];
                if (serial.EndsWith("_root"))
                    serial = serial.Substring(0, serial.Length - 5);
                Write(data, serial, Path.Combine(folder, serial + ".xml"), false);
            }
        }
        else
        {
            var machine = XDocument.Load(Environment.GetEnvironmentVariable("STANDIN_MACHINE"));
            string serial = machine.Descendants("object").Where(o => string.Equals((string)o.Attribute("class"), "Win32_BIOS", StringComparison.OrdinalIgnoreCase))
                .Elements("p").Where(p => (string)p.Attribute("name") == "SerialNumber").Select(p => p.Value).FirstOrDefault() ?? "";
            Write(data, serial.ToUpperInvariant(), Path.Combine(folder, "Entitlement.xml"), true);
        }
        return 0;
    }

    static void Write(XDocument data, string serial, string file, bool thisPC)
    {
        var e = data.Root.Elements("entitlement").FirstOrDefault(x => string.Equals((string)x.Attribute("serial"), serial, StringComparison.OrdinalIgnoreCase));
        string error = e == null ? "214" : (string)e.Attribute("error") ?? "";
        XElement doc;
        if (e == null)
        {
            doc = new XElement("EIAError", new XElement("ErrorID", "214"), new XElement("ErrorLevel", "Error"), new XElement("ErrorText", "No entitlement found for " + serial));
        }
        else
        {
            var unit = new XElement("CombinedUnitEntitlement",
                new XElement("OverallWarrantyStartDate", (string)e.Attribute("start")),
                new XElement("OverallWarrantyEndDate", (string)e.Attribute("end")));
            if ((string)e.Attribute("contractEnd") != null)
                unit.Add(new XElement("OverallContractEndDate", (string)e.Attribute("contractEnd")),
                    new XElement("Contract", new XElement("SvcProductType", (string)e.Attribute("svcType")), new XElement("HPCarePackSerialNumber", serial)));
            if ((string)e.Attribute("country") != null)
                unit.Add(new XElement("OOS", new XElement("ShipToCountry", (string)e.Attribute("country"))));
            doc = new XElement("EntitlementResponse", new XElement("EsHeader"), unit);
            if (error != "")
                doc.Element("EsHeader").Add(new XElement("Warnings", new XElement("Warning",
                    new XElement("ErrorID", error), new XElement("ErrorLevel", "Warning"), new XElement("ErrorText", "Entitlement warning " + error))));
        }
        doc.Save(file);

        string keyPath = @"Software\" + (Environment.Is64BitOperatingSystem ? @"WOW6432Node\" : "") + @"Velvito-Calmelix\HPActiveSupport\HPSF\Warranty" + (thisPC ? "" : @"\" + serial);
        using (var key = Registry.LocalMachine.CreateSubKey(keyPath))
        {
            key.SetValue("WSD", e == null ? "" : Compact((string)e.Attribute("start")));
            key.SetValue("WED", e == null ? "" : Compact((string)e.Attribute("end")));
            key.SetValue("CED", e == null ? "" : Compact((string)e.Attribute("contractEnd")));
            key.SetValue("MsgCodes", error);
        }
    }

    // "2026-03-01" as the registry holds it: "20260301".
    static string Compact(string date)
    {
        return (date ?? "").Replace("-", "");
    }
}
