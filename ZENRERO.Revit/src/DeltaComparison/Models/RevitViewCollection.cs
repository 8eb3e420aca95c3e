/*
 * Named, bindable list of IRevitView items grouped under a view-type label set at construction.
 * Views starts empty and can be replaced; the setter raises no change notification.
 */
using System.Collections.ObjectModel;

namespace ZENRERO.Revit.DeltaComparison.Models
{
    public class RevitViewCollection : IRevitViewCollection
    {
        private ObservableCollection<IRevitView> views;
        private string viewType;

        public ObservableCollection<IRevitView> Views
        {
            get
            {
                return views;
            }
            set
            {
                views = value;
            }
        }

        public string ViewType { get => viewType; }

        public RevitViewCollection(string collectionName)
        {
            this.Views = new ObservableCollection<IRevitView>();
            viewType = collectionName;
        }
    }
}
