using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.AppProperties;

namespace IXVEVO.SupportFramework.Localization
{
    /// <summary>
    /// The product's translations: the installed file &lt;Path&gt;Resources\Translations\&lt;lang&gt;\localize_&lt;lang&gt;.xml
    /// (a LOCALIZATION root with one element per key) of the UI language, then of en-US for a key it lacks.
    /// </summary>
    public class Translations
    {
        static Translations instance;
        readonly List<XElement> files = new List<XElement>();

        /// <summary>The last created translations; created on first use.</summary>
        public static Translations Instance
        {
            get { return instance ?? new Translations(); }
        }

        public Translations()
        {
            foreach (string language in new[] { SupportAssistantCommon.UILanguage, "en-US" })
            {
                string file = SupportAssistantCommon.MainAppPath + @"Resources\Translations\" + language + @"\localize_" + language + ".xml";
                try
                {
                    if (language.Length > 0 && File.Exists(file))
                        files.Add(XDocument.Load(file).Root);
                }
                catch (Exception)
                {
                    // An unreadable file gives no translations; the next language is tried.
                }
            }
            instance = this;
        }

        /// <summary>The text of the key; "" when no file holds it.</summary>
        public string GetTranslationFromKey(string key)
        {
            foreach (XElement root in files)
            {
                XElement text = root.Element(key);
                if (text != null)
                    return text.Value;
            }
            return "";
        }
    }
}
