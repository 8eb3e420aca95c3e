/*
 * Base class that gives models a RaisePropertyChanged helper; the helper does nothing when no
 * handler is attached.
 */
using System.ComponentModel;

namespace ZENRERO.Revit
{
    public abstract class ObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
