/*
 * Runs a window that finds service centers and shows them on an HTML map in a browser control,
 * with buttons and a slider that scale the content. User input (city or zip text, radius, the
 * Return key) is pushed into the SCLMapVM data context, which does the searching. Each time the
 * map must be redrawn, the embedded GoogleMap.html template is read from the assembly and its
 * bracketed placeholders are replaced with coordinates, the country, labels and center details. A
 * copy is then written to Map.html in the temp folder and the text is loaded into Browser. The
 * default map appears on load, the full result map when the list's visibility changes, and a
 * single center's popup on selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ContactTechnicalSupport.ViewModel;
namespace ContactTechnicalSupport
{
    /// <summary>
    /// Interaction logic for SCLMap.xaml
    /// </summary>
    public partial class SCLMap : Window
    {
        /// <summary>
        /// Label prefixes, each a translated resource plus a trailing space, computed once when the
        /// window is built; they lead each detail line of a center's popup and are handed to the
        /// full map as quoted string literals.
        /// </summary>
        string Telephone = localize.getResourceTranslation("Telephone") + " ";
        string Address = localize.getResourceTranslation("Address") + " ";
        string Distance = localize.getResourceTranslation("Distance") + " ";
        string Website = localize.getResourceTranslation("Website") + " ";
        string WorkingHour = localize.getResourceTranslation("WorkingHour") + " ";
        string Email = localize.getResourceTranslation("PROF_MyProfile_Email") + " ";
        string Zip = localize.getResourceTranslation("Zip") + " ";  
        public SCLMap()
        {
            this.InitializeComponent();
            // Tooltips, defaults, focus and the first map need the named controls and resources,
            // so that setup waits for Loaded.
            this.Loaded += SCLMap_Loaded;
            // Return anywhere in the window starts a search, not only in the text box.
            this.KeyDown += SCLMap_KeyDown;
        }
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // The bound is tested before the step, so from 0.55 one click gives 0.45.
            if (this.zoom.Value > 0.5)
                this.zoom.Value -= 0.1;
        }
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // Mirror of ZoomOut_Click: from 3.95 one click gives 4.05.
            if (this.zoom.Value < 4.0)
                this.zoom.Value += 0.1;
        }
        private void Open_Customer_feedback(object sender, RoutedEventArgs e)
        {
            // Without an SCLMapVM data context the click does nothing.
            SCLMapVM sclMapVM = this.DataContext as SCLMapVM;
            if(sclMapVM != null)
                sclMapVM.RunFeedback();
        }
        /// <summary>
        /// ZoomValue and ZoomInverse are dependency properties so XAML can bind to the current
        /// scale and its inverse; both are refreshed in ContentScaleTransform_Changed.
        /// </summary>
        public double ZoomValue
        {
            get
            {
                return (double)GetValue(ZoomValueProperty);
            }
            set
            {
                SetValue(ZoomValueProperty, value);
            }
        }
        public static readonly DependencyProperty ZoomValueProperty =
            DependencyProperty.Register("ZoomValue", typeof(double), typeof(SCLMap));

        public GeneralTransform ZoomInverse
        {
            get { return (GeneralTransform)GetValue(ZoomInverseProperty); }
            set { SetValue(ZoomInverseProperty, value); }
        }
        public static readonly DependencyProperty ZoomInverseProperty =
            DependencyProperty.Register("ZoomInverse", typeof(GeneralTransform), typeof(SCLMap));

        /// <summary>
        /// Copies the slider value and recomputes the inverse so bound elements follow the zoom; if
        /// the transform scales by 2, its inverse scales by 0.5.
        /// </summary>
        private void ContentScaleTransform_Changed(object sender,EventArgs e) 
        {
            ZoomValue = this.zoom.Value;
            ZoomInverse =this.ContentScaleTransform.Inverse;
         }

        private void SCLMap_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SCLMapVM sclMapVM = this.DataContext as SCLMapVM;
                if (sclMapVM != null)
                {
                    // Both display flags are cleared before searching; if the list's visibility
                    // follows the list flag, it goes false and back, so
                    // lstServiceCenters_IsVisibleChanged can run again for the new results.
                    sclMapVM.IsServiceCenterCountShow = false;
                    sclMapVM.IsServiceCenterListShow = false;
                    sclMapVM.SearchCommand.Execute(null);
                }
            }
        }

        public void StreamToFile(Stream stream, string fileName)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Read(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            FileStream fs = new FileStream(fileName, FileMode.Create);
            BinaryWriter bw = new BinaryWriter(fs);
            bw.Write(bytes);
            bw.Close();
            fs.Close();
        }

        private void SCLMap_Loaded(object sender, RoutedEventArgs e)
        {
            // The zoom buttons get the same text as tooltip and as automation name, so screen
            // readers announce them.
            ZoomOut.ToolTip = localize.getResourceTranslation("GLB_ZoomOutTip");
            ZoomIn.ToolTip = localize.getResourceTranslation("GLB_ZoomInTip");
            zoom.ToolTip = localize.getResourceTranslation("GLB_ZoomTip");
            ZoomOut.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, localize.getResourceTranslation("GLB_ZoomOutTip"));
            ZoomIn.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, localize.getResourceTranslation("GLB_ZoomInTip"));
            // Starts at unscaled content.
            zoom.Value = 1;
            // Set here too so ZoomInverse, a reference-type property, is not left null until the
            // first scale change.
            ZoomInverse = this.ContentScaleTransform.Inverse;
            // Setting Text raises txtRadius_TextChanged, which copies 20 into the view model's
            // Radius.
            txtRadius.Text = "20";
            // FindResource throws if the SegmentItem key is absent.
            lstSegments.ItemTemplate = FindResource("SegmentItem") as DataTemplate;
            // Focus goes to the search box so the user can type and press Return at once.
            CityOrZip.Focus();
            ShowDefaultMap();
        }

        /// <summary>
        /// Fills only the latitude, longitude and country placeholders, with fixed starting
        /// coordinates and no service-center data.
        /// </summary>
        private void ShowDefaultMap()
        {
            string temp = "";
            string latitude = "37.37028";
            string longitude = "-122.04056";
            Assembly _assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = _assembly.GetManifestResourceStream("ContactTechnicalSupport.Controls.GoogleMap.html"))
            {
                // A missing resource leaves temp empty; the method then does nothing and the
                // browser keeps its current page.
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        temp = reader.ReadToEnd();
                    }
                }
            }
            if (!string.IsNullOrEmpty(temp))
            {
                temp = temp.Replace("[latValue]", latitude);
                temp = temp.Replace("[lngValue]", longitude);
                // Here the country is JavaScript-string-encoded; the other two map builders escape
                // quotes by hand instead.
                temp = temp.Replace("[country]", HttpUtility.JavaScriptStringEncode(IXVEVO.SupportAssistant.Engine.Contact.Location.CurrentLocation.CountryName));
                try
                {
                    // The temp copy is only a side output; any write failure is swallowed so the
                    // map still loads.
                    StreamWriter sw = new StreamWriter(Path.Combine(Path.GetTempPath(), "Map.html")); 
                    sw.Write(temp);
                    sw.Close();
                }
                catch
                {
                
                }
               Browser.NavigateToString(temp);
            }
        }

        /// <summary>
        /// Blank or whitespace text disables Search; the view model gets the untrimmed text only
        /// when it is non-blank, so clearing the box leaves the last query in CityOrZipCode.
        /// </summary>
        private void CityOrZip_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(CityOrZip.Text.Trim()))
                Search.IsEnabled = false;
            else
            {

                SCLMapVM sclMapVM = this.DataContext as SCLMapVM;
                if (sclMapVM != null)
                {
                    sclMapVM.CityOrZipCode = CityOrZip.Text;
                }
              
                    Search.IsEnabled = true;
              
            }
        }

        /// <summary>
        /// Only text that parses as an int updates Radius; blank or non-numeric input such as "2a"
        /// leaves the previous radius, while "-5" parses and is passed on.
        /// </summary>
        private void txtRadius_TextChanged(object sender, TextChangedEventArgs e)
        {
            int radius;
            if (!string.IsNullOrEmpty(txtRadius.Text.Trim()) && int.TryParse(txtRadius.Text.Trim(), out radius))
            {
                SCLMapVM sclMapVM = this.DataContext as SCLMapVM;
                if (sclMapVM != null)
                {
                    sclMapVM.Radius = radius;
                }
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SCLMapVM sclMapVM = this.DataContext as SCLMapVM;

            // Every center is collapsed first, including the selected one, so the toggle below
            // always ends with the selected center expanded and all others collapsed.
            foreach (ServiceCenterItemVM centerItem in sclMapVM.ServiceCenters)
            {                
                    centerItem.IsExpand = false;              
            }
            ServiceCenterItemVM theSC = lstServiceCenters.SelectedItem as ServiceCenterItemVM;
           
            if (theSC != null)
            {
                if (theSC.IsExpand)
                {
                    theSC.IsExpand = false;
                }
                else
                {
                    theSC.IsExpand = true;
                }
                // Coordinates are formatted with the current culture, so commas are turned into
                // dots below, e.g. "37,5" becomes "37.5", before they enter the script.
                string latitude = theSC.latitude.ToString();
                string longitude = theSC.longitude.ToString();
                if (sclMapVM != null)
                {
                    string temp = "";
                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    using (Stream stream = _assembly.GetManifestResourceStream("ContactTechnicalSupport.Controls.GoogleMap.html"))
                    {
                        if (stream != null)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                temp = reader.ReadToEnd();
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(temp))
                    {
                        temp = temp.Replace("[latValue]", latitude.Replace(",", ".").Replace(" ", "").Replace("\"", "\\\"").Replace("'", "\\'").Trim('\n', '\r',' '));
                        temp = temp.Replace("[lngValue]", longitude.Replace(",", ".").Replace(" ", "").Replace("\"", "\\\"").Replace("'", "\\'").Trim('\n', '\r', ' '));
                        // The country is escaped by hand for quotes rather than encoded.
                        temp = temp.Replace("[country]", IXVEVO.SupportAssistant.Engine.Contact.Location.CurrentLocation.CountryName.Replace("\"", "\\\"").Replace("'", "\\'").Trim('\n', '\r', ' '));

                        // Each detail is HTML-encoded and then JavaScript-string-encoded, because
                        // it ends up inside a quoted script string that is shown as HTML; empty
                        // optional fields are left out.
                        StringBuilder sbContent = new StringBuilder();
                        // Distance gets the unit from txtUnit, e.g. "12,3" becomes "12.3 "
                        // followed by the unit.
                        sbContent.Append("<br>" + Distance + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(theSC.distance.Replace(",", ".").Replace(" ", "").Trim('\n', '\r', ' ')) + " " + txtUnit.Text));
                        sbContent.Append("<br>" + Address + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(theSC.street1.Trim('\n', '\r', ' '))));
                        if (!string.IsNullOrEmpty(theSC.phone))
                        {
                            sbContent.Append("<br>" + Telephone + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(theSC.phone.Trim('\n', '\r', ' '))));
                        }
                        if (!string.IsNullOrEmpty(theSC.email))
                        {
                            sbContent.Append("<br>" + Email + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(theSC.email.Trim('\n', '\r', ' '))));
                        }
                        if (!string.IsNullOrEmpty(theSC.url))
                        {
                            // The URL is HTML-encoded after its quotes are escaped by hand, and
                            // the anchor's attribute quotes are written as \" so they survive
                            // inside the script string.
                            sbContent.Append("<br>" + Website + "<a href=\\\"" + HttpUtility.HtmlEncode(theSC.url.Replace("\"", "\\\"").Replace("'", "\\'").Trim('\n', '\r', ' ')) + "\\\" target=\\\"_blank\\\">" + HttpUtility.HtmlEncode(theSC.url.Replace("\"", "\\\"").Replace("'", "\\'").Trim('\n', '\r', ' ')) + "</a>");
                        }
                        if (!string.IsNullOrEmpty(theSC.zipCd))
                        {
                            sbContent.Append("<br>" + Zip + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(theSC.zipCd.Trim('\n', '\r', ' '))));
                        }
                        if (!string.IsNullOrEmpty(theSC.whDesc))
                        {
                            sbContent.Append("<br>" + WorkingHour + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(theSC.whDesc.Trim('\n', '\r', ' '))));
                        }

                        // This quote closes the script string that the [ContactInfo] replacement
                        // opens, giving "<b>Name</b><br>Distance ...".
                        sbContent.Append("\"");
                        temp = temp.Replace("[ContactInfo]", "\"<b>" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(theSC.name.Trim('\n', '\r', ' '))) + "</b>" + sbContent.ToString());
                        try
                        {
                            StreamWriter sw = new StreamWriter(Path.Combine(Path.GetTempPath(), "Map.html"));
                            sw.Write(temp);
                            sw.Close();
                        }
                        catch
                        {
                        }
                        Browser.NavigateToString(temp);
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs on every visibility change, shown or hidden, and rebuilds the full map whenever the
        /// list has items.
        /// </summary>
        private void lstServiceCenters_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (lstServiceCenters.Items != null && lstServiceCenters.Items.Count > 0)
            {
                List<ServiceCenterItemVM> sclFromServer = new List<ServiceCenterItemVM>();
                foreach (object obj in lstServiceCenters.Items)
                {
                    ServiceCenterItemVM temobj = obj as ServiceCenterItemVM;
                    if (temobj != null)
                    {
                        sclFromServer.Add(temobj);
                    }
                   
                }
               
                StringBuilder sbContent = new StringBuilder();
                foreach (ServiceCenterItemVM scItem in sclFromServer)
                {
                    // One record per center: each starts with a six-character record marker and
                    // its fields are joined by a second marker, in the order lat, lng, phone,
                    // street, name, distance plus unit, email, url, zip, hours; empty optional
                    // fields add nothing.
                    sbContent.Append("[`~``]" + HttpUtility.JavaScriptStringEncode(scItem.latitude.ToString().Replace(",", ".").Replace(" ", "").Trim('\n', '\t', '\r', ' ')) + "[~`~~]" + HttpUtility.JavaScriptStringEncode(scItem.longitude.ToString().Replace(",", ".").Replace(" ", "").Trim('\n', '\t', '\r', ' ')) + "[~`~~]" + (string.IsNullOrEmpty(scItem.phone) ? scItem.phone : HttpUtility.JavaScriptStringEncode(scItem.phone.Trim('\n', '\t', '\r', ' '))) + "[~`~~]" + HttpUtility.JavaScriptStringEncode(scItem.street1.Trim('\n', '\t', '\r', ' ')) + "[~`~~]" + HttpUtility.JavaScriptStringEncode(scItem.name.Trim('\n', '\t', '\r', ' ')) + "[~`~~]" + HttpUtility.JavaScriptStringEncode(scItem.distance.Replace(",",".").Replace(" ", "").Trim('\n', '\t', '\r', ' ')) + " " + txtUnit.Text + "[~`~~]" + (string.IsNullOrEmpty(scItem.email) ? scItem.email : HttpUtility.JavaScriptStringEncode(scItem.email.Trim('\n', '\t', '\r', ' '))) + "[~`~~]" + (string.IsNullOrEmpty(scItem.url) ? scItem.url : HttpUtility.JavaScriptStringEncode(scItem.url.Trim('\n', '\t', '\r', ' '))) + "[~`~~]" + (string.IsNullOrEmpty(scItem.zipCd) ? scItem.zipCd : HttpUtility.JavaScriptStringEncode(scItem.zipCd.Trim('\n', '\t', '\r', ' '))) + "[~`~~]" + (string.IsNullOrEmpty(scItem.whDesc) ? scItem.whDesc : HttpUtility.JavaScriptStringEncode(scItem.whDesc.Trim('\n', '\t', '\r', ' '))));
                }
                SCLMapVM sclMapVM = this.DataContext as SCLMapVM;
                if (sclMapVM != null )
                {
                    string temp = "";
                    Assembly _assembly = Assembly.GetExecutingAssembly();
                    using (Stream stream = _assembly.GetManifestResourceStream("ContactTechnicalSupport.Controls.GoogleMap.html"))
                    {
                        if (stream != null)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                temp = reader.ReadToEnd();
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(temp))
                    {
                        // The full map is centered on the view model's initial coordinates, not on
                        // any single center.
                        temp = temp.Replace("[latValue]", sclMapVM.InitialLat.ToString().Replace(",", ".").Replace(" ", "").Replace("\"", "\\\"").Replace("'", "\\'"));
                        temp = temp.Replace("[lngValue]", sclMapVM.InitialLng.ToString().Replace(",", ".").Replace(" ", "").Replace("\"", "\\\"").Replace("'", "\\'"));
                        temp = temp.Replace("[country]", IXVEVO.SupportAssistant.Engine.Contact.Location.CurrentLocation.CountryName.Replace("\"", "\\\"").Replace("'", "\\'"));
                        // Substring(6) drops the first record's leading marker, so the markers end
                        // up only between records; two centers give A, marker, B.
                        temp = temp.Replace("[ServiceCenters]", sbContent.ToString().Substring(6));
                        // Labels are wrapped in quotes so they become script string literals;
                        // unlike the details, they are not encoded.
                        temp = temp.Replace("[Telephone]", "\"" + Telephone + "\"");
                        temp = temp.Replace("[Address]", "\"" + Address + "\"");
                        temp = temp.Replace("[Distance]", "\"" + Distance + "\"");
                        temp = temp.Replace("[Email]", "\"" + Email + "\"");
                        temp = temp.Replace("[Website]", "\"" + Website + "\"");
                        temp = temp.Replace("[WorkingHour]", "\"" + WorkingHour + "\"");
                        temp = temp.Replace("[Zip]", "\"" + Zip + "\"");
                        try
                        {
                            StreamWriter sw = new StreamWriter(Path.Combine(Path.GetTempPath(), "Map.html"));
                            sw.Write(temp);
                            sw.Close();
                        }
                        catch
                        {
                        }

                        Browser.NavigateToString(temp);
                    }
                }
                // Scrolls the first result into view.
                lstServiceCenters.ScrollIntoView(lstServiceCenters.Items[0]);
            }
        }

        /// <summary>
        /// Unlike the Return key handler, this only resets the display flags and does not execute
        /// SearchCommand here.
        /// </summary>
        private void Search_Click(object sender, RoutedEventArgs e)
        {
            SCLMapVM sclMapVM = this.DataContext as SCLMapVM;
            if (sclMapVM != null)
            {
                sclMapVM.IsServiceCenterCountShow = false;
                sclMapVM.IsServiceCenterListShow = false;

            }
        }

        private void ErrorBlock_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the error block appears while old results are still listed, the default map is
            // shown again; NewValue is a boxed bool, so its text is "True" or "False", which is
            // lower-cased for the test.
            if (lstServiceCenters.Items.Count != 0)
            {
                if (e.NewValue.ToString().ToLower() == "true")
                {
                    ShowDefaultMap();
                }
            }
        }
    }
}
