/*
 * Exposes, for a single QuantityType, the matching quantity of each MpcLicenseEntry sub-license as
 * a bindable uint, reading and writing it through GetQuantity and SetQuantity on that sub-license.
 * It keeps its own reference to each current sub-license, so it can detach from the old one and
 * attach to the new one when the parent replaces it. Changes inside a sub-license are relayed as a
 * change of the property with the same name here. Parent changes to whichever of Total, Used or
 * Free matches its QuantityType are re-raised under that name.
 */
using System.ComponentModel;
using System.Windows;
using WibuCmNET;

namespace LicenseWizard.LicenseLog
{
    public class MpcQuantityExtVm : QuantityExtVm
    {
        public MpcQuantityExtVm(MpcLicenseEntry parent, QuantityType quantityType)
            : base(parent, quantityType)
        {
            m_Parent = parent;
            // Subscribes to whatever sub-licenses the parent already holds; each call also raises
            // that property's change event.
            UpdateSubscription(ref m_MvCountLic, m_Parent.MvCount, "MvCount");
            UpdateSubscription(ref m_CvCountLic, m_Parent.CvCount, "CvCount");
            UpdateSubscription(ref m_DvCountLic, m_Parent.DvCount, "DvCount");
            UpdateSubscription(ref m_StepperCountLic, m_Parent.StepperCount, "StepperCount");
            UpdateSubscription(ref m_MonitorCountLic, m_Parent.MonitorCount, "MonitorCount");
        }

        protected void UpdateSubscription(ref LicenseVm subLicense, LicenseVm newLicense, string subPropertyName)
        {
            // The same instance, including both being null, means there is nothing to rewire and
            // no event is raised.
            if (subLicense == newLicense) return;
            // Unhooking the old sub-license first stops a replaced object from driving this view
            // model; otherwise stale instances would keep triggering handler calls.
            if (subLicense != null) subLicense.PropertyChanged -= HandleParentPropertyChanged;
            subLicense = newLicense;
            if (subLicense != null) subLicense.PropertyChanged += HandleParentPropertyChanged;
            // Raised even when the new sub-license is null, so bindings re-read the property and
            // fall back to 0.
            OnPropertyChanged(subPropertyName);
        }

        protected override void HandleParentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null || sender == null) return;
            var cmp = System.StringComparison.InvariantCulture;
            // For example, QuantityType.Used maps to "Used", so only the parent's Used change is
            // forwarded from the parent's own quantity properties.
            var prop = GetPropertyNameForType(QuantityType);
            if (sender == m_Parent)
            {
                // A null or empty property name means every property may have changed, so each
                // check below then passes.
                var isUnknown = string.IsNullOrEmpty(e.PropertyName);
                if (isUnknown || string.Equals(e.PropertyName, prop, cmp))
                {
                    OnPropertyChanged(prop);
                }
                // When the parent swaps a sub-license, the change arrives as that property's name,
                // and resubscribing moves the handler to the new instance.
                if (isUnknown || string.Equals(e.PropertyName, "MvCount"))
                {
                    UpdateSubscription(ref m_MvCountLic, m_Parent.MvCount, "MvCount");
                }
                    
                if (isUnknown || string.Equals(e.PropertyName, "CvCount"))
                {
                    UpdateSubscription(ref m_CvCountLic, m_Parent.CvCount, "CvCount");
                }

                if (isUnknown || string.Equals(e.PropertyName, "DvCount"))
                {
                    UpdateSubscription(ref m_DvCountLic, m_Parent.DvCount, "DvCount");
                }

                if (isUnknown || string.Equals(e.PropertyName, "StepperCount"))
                {
                    UpdateSubscription(ref m_StepperCountLic, m_Parent.StepperCount, "StepperCount");
                }

                if (isUnknown || string.Equals(e.PropertyName, "MonitorCount"))
                {
                    UpdateSubscription(ref m_MonitorCountLic, m_Parent.MonitorCount, "MonitorCount");
                }
            }
            else if (sender == m_Parent.MvCount)
            {
                OnPropertyChanged("MvCount");
            }
            else if (sender == m_Parent.CvCount)
            {
                OnPropertyChanged("CvCount");
            }
            else if (sender == m_Parent.DvCount)
            {
                OnPropertyChanged("DvCount");
            }
            else if (sender == m_Parent.StepperCount)
            {
                OnPropertyChanged("StepperCount");
            }
            else if (sender == m_Parent.MonitorCount)
            {
                OnPropertyChanged("MonitorCount");
            }
        }

        public uint MvCount
        {
            // A missing sub-license reads as 0, and the null-conditional call silently drops a
            // write to it.
            get => m_Parent.MvCount?.GetQuantity(QuantityType) ?? 0;
            set => m_Parent.MvCount?.SetQuantity(QuantityType, value);
        }

        public uint CvCount
        {
            get => m_Parent.CvCount?.GetQuantity(QuantityType) ?? 0;
            set => m_Parent.CvCount?.SetQuantity(QuantityType, value);
        }

        public uint DvCount
        {
            get => m_Parent.DvCount?.GetQuantity(QuantityType) ?? 0;
            set => m_Parent.DvCount?.SetQuantity(QuantityType, value);
        }

        public uint StepperCount
        {
            get => m_Parent.StepperCount?.GetQuantity(QuantityType) ?? 0;
            set => m_Parent.StepperCount?.SetQuantity(QuantityType, value);
        }

        public uint MonitorCount
        {
            get => m_Parent.MonitorCount?.GetQuantity(QuantityType) ?? 0;
            set => m_Parent.MonitorCount?.SetQuantity(QuantityType, value);
        }

        private static string GetPropertyNameForType(QuantityType type)
        {
            switch (type)
            {
                case QuantityType.Total:
                    return "Total";
                case QuantityType.Used:
                    return "Used";
                case QuantityType.Free:
                    return "Free";
                default:
                    // Reached only for a value outside the three defined members, such as an
                    // integer cast to QuantityType.
                    throw new System.ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }
        private readonly MpcLicenseEntry m_Parent; 
        /// <summary>
        /// The last sub-license subscribed to, kept apart from the parent's property so
        /// UpdateSubscription can detect a replacement and unhook the old instance.
        /// </summary>
        private LicenseVm m_MvCountLic;
        private LicenseVm m_CvCountLic;
        private LicenseVm m_DvCountLic;
        private LicenseVm m_StepperCountLic;
        private LicenseVm m_MonitorCountLic;
    }
}
