using Xamarin.Forms;
using Syncfusion.XlsIO;

using RalteLix.Models;
using Acr.UserDialogs;

using Microsoft.AppCenter.Analytics;
using Syncfusion.SfRating.XForms;
using System.Dynamic;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace RalteLix.Views
{
    /// <summary>
    /// Page to take a signature of the client
    /// </summary>
    public partial class CertificatesMergePage : ContentPage
    {
        /// <summary>
        /// Constructor of the page
        /// </summary>
        public CertificatesMergePage()
        {
        // InitializeComponent is generated from this page's markup and builds its controls; it
        // must run first in the constructor, or any control field read afterwards is still null.
        InitializeComponent();
        }
    }
}
