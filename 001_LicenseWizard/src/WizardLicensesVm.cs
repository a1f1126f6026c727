/*
 * Wizard page that lists every license on this computer, grouped by server, container and dongle
 * id, with a Back button that ends the page. A FileReader merges the given licenses into one list.
 * That list's default WPF collection view gets a custom comparer and three group levels. The view
 * is exposed as LicensesView and the list as Licenses, and Back completes the task awaited by
 * WaitForUserAsync.
 */
using LicenseWizard.LicenseLog;
using LicenseWizard.WibuLicenses;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace LicenseWizard
{
    public class WizardLicensesVm : LicWizardBaseVm
    {
        /// <summary>
        /// Orders licenses for the grouped view. It also implements the non-generic IComparer
        /// because ListCollectionView.CustomSort takes that interface, and that overload forwards
        /// to the typed comparison.
        /// </summary>
        private class LicSorter : IComparer<LicenseVm>, System.Collections.IComparer
        {
            public static LicSorter Instance = new LicSorter();

            #region IComparer<LicenseVm> Members

            public int Compare(LicenseVm x, LicenseVm y)
            {
                // A null entry sorts before any license, and the same reference, or two nulls,
                // compare equal.
                if (ReferenceEquals(x, y))
                {
                    return 0;
                }

                if (y == null)
                {
                    return 1;
                }

                if (x == null)
                {
                    return -1;
                }

                // first group by server name
                // Wibu convention is to have "localhost" for local server "
                bool xlocalHost = string.Equals(x.Server, "localhost", StringComparison.OrdinalIgnoreCase);
                bool ylocalHost = string.Equals(y.Server, "localhost", StringComparison.OrdinalIgnoreCase);

                int res;

                // A server equal to "localhost", ignoring case, goes before every other server,
                // and two localhost spellings tie. For example, "LOCALHOST" against "alpha" gives
                // -1, while "localhost" against "LocalHost" gives 0 and falls through to the
                // container.
                if (xlocalHost)
                {
                    res = ylocalHost ? 0 : -1;
                }
                else if (ylocalHost)
                {
                    res = +1;
                }
                else
                {
                    // Other servers use ordinal order, so uppercase letters sort before lowercase
                    // ones and "Zeta" comes before "alpha".
                    res = string.Compare(x.Server, y.Server, StringComparison.Ordinal);
                }

                // Each later key is consulted only when all earlier keys tie.
                if (res != 0)
                {
                    return res;
                }

                // group by container name
                res = string.Compare(x.Container, y.Container, StringComparison.Ordinal);

                if (res != 0)
                {
                    return res;
                }

                // group by dongle id
                res = string.Compare(x.TokenId, y.TokenId, StringComparison.Ordinal);

                if (res != 0)
                {
                    return res;
                }

                // then group by product name
                res = string.Compare(x.Name, y.Name, StringComparison.Ordinal);

                if (res != 0)
                {
                    return res;
                }

                // then by expiration date
                res = Nullable.Compare(x.ExpirationUtc, y.ExpirationUtc);

                // Nullable.Compare ranks a missing date before any present one, so among otherwise
                // equal licenses one without an expiration comes first.
                if (res != 0)
                {
                    return res;
                }

                // then by total seat count
                res = x.Total.CompareTo(y.Total);

                if (res != 0)
                {
                    return res;
                }

                // then group by firm code
                res = x.FirmCode.CompareTo(y.FirmCode);

                if (res != 0)
                {
                    return res;
                }

                // then product code
                res = x.ProductCode.CompareTo(y.ProductCode);

                if (res != 0)
                {
                    return res;
                }

                // then min maintenance
                res = Nullable.Compare(x.MinMaintenanceUtc, y.MinMaintenanceUtc);

                if (res != 0)
                {
                    return res;
                }

                // then by available count
                res = x.Free.CompareTo(y.Free);

                if (res != 0)
                {
                    return res;
                }

                // then by used count
                res = x.Used.CompareTo(y.Used);

                if (res != 0)
                {
                    return res;
                }

                // then max maintenance
                res = Nullable.Compare(x.MaxMaintenanceUtc, y.MaxMaintenanceUtc);

                if (res != 0)
                {
                    return res;
                }

                return string.Compare(x.TokenId, y.TokenId, StringComparison.Ordinal);
            }

            /// <summary>
            /// Untyped entry point used by the view. If either side is a LicenseVm, the other side
            /// is cast with as, so a non-LicenseVm becomes null and sorts first. Two non-license
            /// objects compare equal, and a single null among them goes first.
            /// </summary>
            public int Compare(object x, object y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }

                var left = x as LicenseVm;
                var right = y as LicenseVm;

                if (left != null || right != null)
                {
                    return Compare(left, right);
                }

                if (x == null)
                {
                    return -1;
                }

                if (y == null)
                {
                    return +1;
                }

                return 0;
            }

            #endregion
        }


        private readonly TaskCompletionSource<bool> m_TaskCompleter;
        private readonly IList<LicenseVm> m_Licenses;
        private readonly CollectionView m_LicensesView;

        public WizardLicensesVm(WizardManager manager, IMainData mainData,
                                IReadOnlyList<LicenseVm> allLicenses)
            : base(manager, mainData)
        {
            m_TaskCompleter = new TaskCompletionSource<bool>();

            Header.Text = "Licenses Available on This Computer";

            Button1Visibility = Visibility.Collapsed;

            Button2Text = "Back";
            Button2Visibility = Visibility.Visible;
            Button2Command = new RelayCommand(x => Back(), CanExecuteBack);

            FileReader logReader = new FileReader();
            // The view and Licenses both use the list returned by MergeEntries rather than
            // allLicenses itself.
            List<LicenseVm> licenses = logReader.MergeEntries(allLicenses);
            m_Licenses = licenses;

            // WPF hands out one default view per collection, so the sorting and grouping set here
            // apply wherever this same list is bound through its default view.
            var view = CollectionViewSource.GetDefaultView(licenses) as ListCollectionView;

            view.CustomSort = LicSorter.Instance;

            ObservableCollection<GroupDescription> grouping = view.GroupDescriptions;
            // Any existing group descriptions are cleared first, so only these three levels
            // remain. Each level nests inside the one added before it: server, then container,
            // then dongle id.
            grouping.Clear();
            grouping.Add(new PropertyGroupDescription("ServerText"));
            grouping.Add(new PropertyGroupDescription("ContainerText"));
            grouping.Add(new PropertyGroupDescription("TokenIdText"));

            m_LicensesView = view;

            var content = new WizConSimpleVm();
            Content = content;
        }

        public IList<LicenseVm> Licenses => m_Licenses;

        public System.ComponentModel.ICollectionView LicensesView => m_LicensesView;

        #region Commands

        private bool CanExecuteBack(object parameter)
        {
            return true;
        }

        private void Back()
        {
            m_TaskCompleter.TrySetResult(true);
        }

        #endregion

        public async Task WaitForUserAsync()
        {
            _ = await m_TaskCompleter.Task;
        }

        /// <summary>
        /// Builds one LicenseVmFromCmLicense for each CmLicense the license manager lists, in the
        /// manager's order.
        /// </summary>
        private List<LicenseVm> LoadLicenses()
        {
            CmLicense[] allLicenses = LicenseManager.ListAllLicenses(true, true);

            var allLicensesNew = new List<LicenseVm>();

            foreach (CmLicense lic in allLicenses)
            {
                LicenseVm licenseInfo = new LicenseVmFromCmLicense(lic);
                allLicensesNew.Add(licenseInfo);
            }

            return allLicensesNew;
        }
    }
}
