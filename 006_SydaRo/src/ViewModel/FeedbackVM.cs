/*
 * Collects a yes/no answer and free-text comments as feedback. BuildQueryString turns them,
 * together with details of the current product, into query parameters. Choosing either answer
 * enables submission, and BuildQueryString reads the answer and the comments at the moment it is
 * called.
 */
using SydaRo.Utils;
using SydaRo.Models;
namespace SydaRo.ViewModel
{
    public class FeedbackVM : BindableBase
    {
        private bool _SelectYes;
        private bool _SelectNo;
        private bool _IsSubmitEnabled;
        private string _UserComments;
        /// <summary>
        /// Any assignment, even false, turns IsSubmitEnabled on before the value is stored;
        /// SelectNo behaves the same way.
        /// </summary>
        public bool SelectYes
        {
            get { return _SelectYes; }
            set
            {
                IsSubmitEnabled = true;
                SetProperty(ref _SelectYes, value);
            }
        }
        public bool SelectNo
        {
            get { return _SelectNo; }
            set
            {
                IsSubmitEnabled = true;
                SetProperty(ref _SelectNo, value);
            }
        }
        public bool IsSubmitEnabled
        {
            get { return _IsSubmitEnabled; }
            set { SetProperty(ref _IsSubmitEnabled, value); }
        }

        public string UserComments
        {
            get { return _UserComments; }
            set { SetProperty(ref _UserComments, value); }
        }
        public string SendFeedback
        {
            get
            {
                return Localization.GetLocalizedEntry("txtSendFeedback");
            }
        }



        /// <summary>
        /// Returns a fragment that starts with "&amp;", so it is meant to be appended to an
        /// existing query string. MainR is "1" only when SelectYes is true and "2" otherwise,
        /// including when neither answer is chosen; SelectNo is not read.
        /// Common.AppInstance.CurrentProduct must be set.
        /// </summary>
        public string BuildQueryString()
        {
            string param_MainR;
            string param_SubR;

            if (SelectYes) { param_MainR = "1"; } else { param_MainR = "2"; }
            param_SubR = string.Empty;
            // Only the comments are URL-encoded. LP and SubR are sent empty, and if the comments
            // are null, UrlEncode returns null, which concatenation turns into an empty value.
            return "&LP=" + "" + "&Hpsa=" + Common.HPSAVersion + "&Pn=" + Common.AppInstance.CurrentProduct.ProductNumber + "&Pl=" + Common.AppInstance.CurrentProduct.ProductLineCode + "&MainR=" + param_MainR + "&SubR=" + "" + "&Context=HPWC" + "&Comments=" + System.Net.WebUtility.UrlEncode(UserComments);
        }
    }
}
