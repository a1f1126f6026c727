/*
 * Extends LicenseEntry with five optional sub-licenses, each a LicenseVm held in a property that
 * notifies when it is replaced. The constructor also builds one MpcQuantityExtVm per QuantityType,
 * so the total, used and free counts of those sub-licenses can each be bound separately.
 */
namespace LicenseWizard.LicenseLog
{
    public class MpcLicenseEntry : LicenseEntry
    {
        public MpcLicenseEntry(uint initCode) : base(initCode)
        {
            // The three ext view models are created before the sub-license fields are set below.
            // Each of them therefore sees only null sub-licenses at construction time.
            m_TotalExtVm = new MpcQuantityExtVm(this, QuantityType.Total);
            m_UsedExtVm = new MpcQuantityExtVm(this, QuantityType.Used);
            m_FreeExtVm = new MpcQuantityExtVm(this, QuantityType.Free);
            m_MvCount = null;
            m_DvCount = null;
            m_CvCount = null;
            m_StepperCount = null;
            m_MonitorCount = null;
        }

        /// <summary>
        /// Replacing the whole sub-license raises MvCount on this entry, which MpcQuantityExtVm
        /// listens for so it can move its subscription.
        /// </summary>
        public LicenseVm MvCount
        {
            get => m_MvCount;
            set => SetProperty(ref m_MvCount, value);
        }
        public LicenseVm DvCount
        {
            get => m_DvCount;
            set => SetProperty(ref m_DvCount, value);
        }
        public LicenseVm CvCount
        {
            get => m_CvCount;
            set => SetProperty(ref m_CvCount, value);
        }
        public LicenseVm StepperCount
        {
            get => m_StepperCount;
            set => SetProperty(ref m_StepperCount, value);
        }
        public LicenseVm MonitorCount
        {
            get => m_MonitorCount;
            set => SetProperty(ref m_MonitorCount, value);
        }

        private LicenseVm m_MvCount;
        private LicenseVm m_DvCount;
        private LicenseVm m_CvCount;
        private LicenseVm m_StepperCount;
        private LicenseVm m_MonitorCount;
    }
}
