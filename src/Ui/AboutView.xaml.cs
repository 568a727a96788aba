using System.Windows;
using System.Windows.Controls;

namespace Brarovo.Front.Api.EfstaFr.Ui
{
    /// <summary>
    /// A modal-like window showing the info about Front, plugin versions and EFR version.
    /// </summary>
    public sealed partial class AboutView : UserControl
    {
        /// <summary>
        /// InitializeComponent must run first; it creates the named text blocks that AboutViewer
        /// fills through an object initializer.
        /// </summary>
        public AboutView() : base()
        {
            InitializeComponent();
        }
    }
}
