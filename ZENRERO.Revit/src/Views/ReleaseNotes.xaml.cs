using System.Windows;

namespace ZENRERO.Revit.Views
{

    /// <summary>
    /// Interaction logic for ReleaseNotes.xaml
    /// </summary>
    public partial class ReleaseNotes : Window
    {

        #region Bindable Properties
        /// <summary>
		/// Bindable Dependency Property for ProductTitle
		/// </summary>
		public static readonly DependencyProperty ProductTitleProperty =
						   DependencyProperty.Register("ProductTitle", typeof(string), typeof(ReleaseNotes));

		/// <summary>
		/// CLR Property Wrapper for ProductTitle
		/// </summary>
		public string ProductTitle
        {
            get { return (string)GetValue(ProductTitleProperty); }
            set { SetValue(ProductTitleProperty, value); }
        }
        #endregion

        /// <summary>
        /// Builds the window, sets the title, loads the notes and binds the window to itself; the
        /// title binding in XAML reads ProductTitle from this DataContext.
        /// </summary>
        public ReleaseNotes(string _title, string _notes)
        {
            InitializeComponent();

            ProductTitle = _title;
            // NavigateToString is skipped for null or empty notes, so the browser stays blank
            // rather than being handed nothing to render.
            if (!string.IsNullOrEmpty(_notes))
                 wb.NavigateToString(_notes);
            DataContext = this;
        }
    }
}
