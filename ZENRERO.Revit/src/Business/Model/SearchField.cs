/*
 * Pairs an underlying field name with the text shown for it. Both are stored as WPF dependency
 * properties, so bound views can see changes to either. The only constructor takes both values, so
 * each instance is created with the two strings supplied.
 */
using System.Windows;

namespace ZENRERO.Revit.Business.Model
{
    public class SearchField : DependencyObject
    {
        // Define FieldName property
        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(SearchField));

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        // Define DisplayName property
        public static readonly DependencyProperty DisplayNameProperty =
            DependencyProperty.Register(nameof(DisplayName), typeof(string), typeof(SearchField));

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        // Constructor
        public SearchField(string _FieldName, string _DisplayName)
        {
            // Both arguments are stored as given; a null argument leaves the property null, the
            // same as its registered default.
            FieldName = _FieldName;
            DisplayName = _DisplayName;
        }
    }
}
