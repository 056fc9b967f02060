using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace ContactTechnicalSupport.Controls
{
    /// <summary>
    /// The map page in a Windows Forms WebBrowser: the embedded GoogleMap.html with its
    /// [latValue], [lngValue] and [country] placeholders filled, placed into the given Border;
    /// ready is called once the page has loaded. Show and Hide show or hide the browser.
    /// </summary>
    public class WebBrowserWF
    {
        readonly System.Windows.Forms.WebBrowser _browser = new System.Windows.Forms.WebBrowser { ScriptErrorsSuppressed = true };

        public WebBrowserWF(Action ready, Border placeHolder, string country, string lat, string lng, string param)
        {
            _browser.DocumentCompleted += (sender, e) => ready();
            if (placeHolder != null)
                placeHolder.Child = new WindowsFormsHost { Child = _browser };

            string page = "";
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ContactTechnicalSupport.Controls.GoogleMap.html"))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                        page = reader.ReadToEnd();
                }
            }
            _browser.DocumentText = page.Replace("[latValue]", lat).Replace("[lngValue]", lng)
                .Replace("[country]", HttpUtility.JavaScriptStringEncode(country ?? ""));
        }

        public void Show()
        {
            _browser.Visible = true;
        }

        public void Hide()
        {
            _browser.Visible = false;
        }
    }
}
