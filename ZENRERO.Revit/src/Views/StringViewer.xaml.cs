/*
 * Displays a given string in a FlowDocument under a caller-chosen title and startup position. The
 * constructor fills both dependency properties and then makes the window its own DataContext, so
 * the XAML binds to WindowTitle and FlowDoc directly.
 */
using Microsoft.Win32;
using ZENRERO.Revit.Helpers;
using System.Windows;
using System.Windows.Documents;

namespace ZENRERO.Revit.Views
{
    /// <summary>
    /// Interaction logic for StringViewer.xaml
    /// </summary>
    public partial class StringViewer : Window
    {
        #region DependencyProperties ///////////////////////////////////////////////////////////////////////////////////
        public static readonly DependencyProperty WindowTitleProperty =
         DependencyProperty.Register("WindowTitle", typeof(string), typeof(StringViewer));
        public string WindowTitle
        {
            get { return (string)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        public static readonly DependencyProperty FlowDocProperty =
            DependencyProperty.Register("FlowDoc", typeof(FlowDocument), typeof(StringViewer));
        public FlowDocument FlowDoc
        {
            get { return (FlowDocument)GetValue(FlowDocProperty); }
            set { SetValue(FlowDocProperty, value); }
        }
        #endregion /////////////////////////////////////////////////////////////////////////////////////////////////////



        /// <summary>
        /// WindowStartupLocation takes effect only if it is set before the window is shown. The
        /// whole string becomes one Run in a single Paragraph, and DataContext is set last so the
        /// first binding pass already sees both values.
        /// </summary>
        public StringViewer(string _title, string _string, WindowStartupLocation _location)
        {
            InitializeComponent();
            WindowStartupLocation = _location;
            WindowTitle = _title;
            Paragraph paragraph = new Paragraph();
            paragraph.Inlines.Add(_string);
            FlowDoc = new FlowDocument(paragraph);
            DataContext = this;
        }
    }

}
