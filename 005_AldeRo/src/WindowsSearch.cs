/*
 * Shows search results in a help pane and keeps a history of searched keywords in an XML file.
 * Start displays the results and then records the search, while updateSearchRecord can also be
 * called on its own. Each record is a SearchTerm element holding the date as yyyyMMdd, the keyword
 * and the device serial, appended under the SearchTerms root.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.IO;
using System.Management;

using HelpPane;
using AldeRo.Properties;

namespace AldeRo
{
    public class WindowsSearch
    {


        /// <summary>
        /// Any exception from the pane or the record file is shown in a message box and not
        /// rethrown, so the caller carries on as if it succeeded.
        /// </summary>
        public static void Start(string searchKeyword, string device)
        {
            try
            {
                HxHelpPane myPane = new HxHelpPane();
                myPane.DisplaySearchResults(searchKeyword);
                updateSearchRecord(searchKeyword, device);
            }
            catch (Exception ex)
            {
                MessageBox.Show("exception in search: " + ex.Message);
            }
        }

        public static void updateSearchRecord(string keyword, string device)
        {
            //save the searched keyword to the search data file
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\MellaDor" + "\\HP Support Framework\\Data";
            // The folder lies under the machine-wide common application data folder, and
            // CreateDirectory also builds any missing parent folders.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            // The first search creates the file with its root element and a single entry.
            if (!File.Exists(folderPath + "\\SearchTerms.xml"))
            {
                //create new search data xml file
                new XDocument(
                  new XElement("SearchTerms",
                  new XElement("SearchTerm",
                    new XElement("Date", DateTime.Now.ToString("yyyyMMdd")),
                      new XElement("Keywords", keyword),
                      new XElement("Device", device)
                    )
                  )
                ).Save(folderPath + "\\SearchTerms.xml");
            }
            else
            {
                XDocument doc = XDocument.Load(folderPath + "\\SearchTerms.xml");
                XElement searchTermsNode = doc.Descendants("SearchTerms").FirstOrDefault();
                // If an existing file lacks a SearchTerms element the entry is dropped without
                // saving; a file that fails to parse throws to the caller.
                if (searchTermsNode != null)
                {
                    //update existing search data xml file
                    XElement nodeSearchTerm = new XElement("SearchTerm",
                                                new XElement("Date", DateTime.Now.ToString("yyyyMMdd")),
                                                new XElement("Keywords", keyword),
                                                new XElement("Device", device));

                    // Each call appends a new entry, so repeated keywords are kept as separate
                    // entries.
                    searchTermsNode.Add(nodeSearchTerm);
                    doc.Save(folderPath + "\\SearchTerms.xml");
                }
            }
        }

        
    }


}
