using System.ComponentModel;

namespace LicenseWizard
{
    /// <summary>
    /// Follows one quantity type of a licence and re-raises the licence's changes under the
    /// licence's property names.
    /// </summary>
    public class QuantityExtVm : ViewModelBase
    {
        public QuantityExtVm(LicenseVm parent, QuantityType quantityType)
        {
            QuantityType = quantityType;
            parent.PropertyChanged += HandleParentPropertyChanged;
        }

        public QuantityType QuantityType { get; }

        protected virtual void HandleParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }
    }
}
