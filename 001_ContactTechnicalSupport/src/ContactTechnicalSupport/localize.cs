/*
 * Looks up a UI string by key in the XML kept in application properties, under the current UI
 * language node, falling back to en-US.
 */
using System.Xml;
using System.Windows;

namespace ContactTechnicalSupport
{
    public class localize
    {
        public static string getResourceTranslation(string strKey)
        {
            string strResult = string.Empty;

            try
            {
                XmlDocument objLocalizeXML = (XmlDocument)Application.Current.Properties["localize"];

                XmlNode objNode = objLocalizeXML.DocumentElement.SelectSingleNode(IXVEVO.SupportFramework.Common.AppProperties.SupportAssistantCommon.UILanguage + "/" + strKey);

                if (objNode == null)
                {
                    objNode = objLocalizeXML.DocumentElement.SelectSingleNode("en-US/" + strKey);
                }

                // Any failure, such as missing XML or a key absent in both languages, ends in the
                // empty result.
                return objNode.InnerText;
            }
            catch
            {
            }

            return strResult;
        }
    }
}
