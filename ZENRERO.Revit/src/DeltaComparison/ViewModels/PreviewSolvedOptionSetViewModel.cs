/*
 * View model for previewing one product. It holds the product, the Revit views grouped by type and
 * the view currently chosen, and it exposes Select, Reset and Isolate commands. Each command runs
 * a callback set by the owner, then updates the read-only IsSelected and IsIsolated flags. The
 * flags change without PropertyChanged, so bindings to them do not refresh on their own.
 */
using ZENRERO.Revit.DeltaComparison.Models;
using ZENRERO.Revit.Views.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace ZENRERO.Revit.DeltaComparison.ViewModels
{
    public class PreviewSolvedOptionSetViewModel : ObjectBase
    {
        private bool isSelected = false;
        private bool isIsolated = false;
        /// <summary>
        /// The owner assigns these callbacks after construction; a null callback is skipped, and
        /// only the flags change.
        /// </summary>
        public Action? selectAction;
        public Action? resetAction;
        public Action? isolateAction;

        public bool IsSelected {  
            get
            {
                return isSelected;
            } 
        }
        public bool IsIsolated
        {
            get
            {
                return isIsolated;
            }
        }
        private IBIMImportProductAdapter product;
        private ObservableCollection<IRevitViewCollection> views;
        private IRevitView currentView;

        public IBIMImportProductAdapter Product {
            get { 
                return product;
            }
            set
            {
                product = value;
                RaisePropertyChanged("Product");
            }   
        }
        public ObservableCollection<IRevitViewCollection> Views
        {
            get
            {
                return views;
            }
            set
            {
                views = value;
                RaisePropertyChanged("Views");
            }
                
        }

        public IRevitView CurrentView 
        {
            get
            {
                return currentView;
            }
            set
            {
                currentView = value;
                RaisePropertyChanged("CurrentView");
            }
        }

        public ICommand SelectCommand
        {
            get
            {
                // Each read of the property creates a new RelayCommand wrapping the same handler.
                return new RelayCommand(SelectCommand_Execute);
            }
        }     
        
        


        private void SelectCommand_Execute(object obj)
        {
            // The callback runs before the flag is set, so code inside it still sees the previous
            // IsSelected value.
            selectAction?.Invoke();
            isSelected = true;
        }

        public ICommand ResetCommand
        {
            get
            {
                return new RelayCommand(ResetCommand_Execute);
            }
        }

        private void ResetCommand_Execute(object obj)
        {
            // Reset clears both flags, and Select or Isolate can set them again afterwards.
            resetAction?.Invoke();
            isSelected = false;
            isIsolated = false;
        }

        public ICommand IsolateCommand
        {
            get
            {
                return new RelayCommand(IsolateCommand_Execute);
            }
        }

        private void IsolateCommand_Execute(object obj)
        {
            isolateAction?.Invoke();
            // Isolating does not set IsSelected, so the two flags are independent.
            isIsolated = true;
        }
        public PreviewSolvedOptionSetViewModel(IBIMImportProductAdapter product) {
            this.product = product;
            // Views starts as an empty collection, while CurrentView stays null until it is
            // assigned.
            this.Views = new ObservableCollection<IRevitViewCollection>();
        }
    }
}
