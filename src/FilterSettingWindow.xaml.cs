/*
 * Shows a dialog listing each series as a heading followed by its products with check boxes, and
 * saves which products are chosen. On load, InitFilterSettings reads the stored filter through
 * FilterSettingUtil.GetFilterSetting and fills mFilterItems, which is bound to ListViewFilter. The
 * select-all, clear-all and OK handlers all read or change IsChecked on those same items.
 * SaveFilterSetting turns the check states into either the IsCheckAll flag or a list of checked
 * names, then passes the changed setting to FilterSettingUtil.UpdateFilterSetting. Only product
 * rows hold a check state; series rows always report false and ignore writes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace SoftwareUpdateUtility
{
    #region FilterSettingWindow

    /// <summary>
    /// Interaction logic for FilterSettingWindow.xaml
    /// </summary>
    public partial class FilterSettingWindow : Window
    {
        /// <summary>
        /// The list's ItemsSource; InitFilterSettings clears and refills whichever collection is in
        /// this field.
        /// </summary>
        private ObservableCollection<FilterItem> mFilterItems = new ObservableCollection<FilterItem>();

        /// <summary>
        /// Base type for one row of the list; IsTitle and IsProduct tell heading rows apart from
        /// product rows, and SaveFilterSetting reads only product rows.
        /// </summary>
        public abstract class FilterItem : ICloneable
        {
            public string Text
            {
                get;
                set;
            }

            public abstract bool IsTitle
            {
                get;
            }

            public abstract bool IsProduct
            {
                get;
            }

            public abstract bool IsChecked
            {
                get;
                set;
            }

            /// <summary>
            /// MemberwiseClone makes a shallow copy, so for a product row the copy also shares the
            /// PropertyChanged handler list.
            /// </summary>
            public object Clone()
            {
                return MemberwiseClone();
            }
        }


#region FilterSeriesItem

        /// <summary>
        /// Heading row for a series: IsChecked is fixed at false and its setter discards the value,
        /// so select-all and clear-all leave it unchanged and the OK check never counts it.
        /// </summary>
        public class FilterSeriesItem : FilterItem
        {
            public FilterSeriesItem(string seriesName)
            {
                Text = seriesName;
            }

            public override bool IsTitle
            {
                get { return true; }
            }

            public override bool IsProduct
            {
                get { return false; }
            }

            public override bool IsChecked
            {
                get { return false; }
                set { }
            }
        }

#endregion

#region FilterProductItem

        /// <summary>
        /// Product row; raising PropertyChanged for IsChecked lets a bound check box follow changes
        /// made from code, such as select-all.
        /// </summary>
        public class FilterProductItem : FilterItem, INotifyPropertyChanged
        {
            bool mIsChecked = false;

            public FilterProductItem(string productName)
            {
                Text = productName;
            }

            public override bool IsTitle
            {
                get { return false; }
            }

            public override bool IsProduct
            {
                get { return true; }
            }

            public override bool IsChecked
            {
                get { return mIsChecked; }
                set
                {
                    mIsChecked = value;
                    // Raised on every set, even when the value is unchanged.
                    OnPropertyChanged("IsChecked");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string info)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }
        }

#endregion

        public FilterSettingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter only replaces the field; the list shows the new collection after
        /// InitFilterSettings next runs, which clears it and binds it.
        /// </summary>
        public ObservableCollection<FilterItem> FilterItems
        {
            get { return mFilterItems; }
            set
            {
                mFilterItems = value;
            }
        }

        public void InitFilterSettings()
        {
            FilterSetting filter = FilterSettingUtil.GetFilterSetting();
            FilterInfo filterInfo = new FilterInfo();
            List<SeriesInfo> seriesInfoList = new List<SeriesInfo>();
            List<string> checkedProduct = new List<string>();
            // Defaults used when no setting is stored: no series and all products checked.
            bool checkAll = true;

            if (filter != null)
            {
                filterInfo = filter.FilterInfo;
                checkedProduct = filter.CheckedProductName;
                checkAll = filter.IsCheckAll;

                if (filterInfo != null) 
                {
                    seriesInfoList = filterInfo.SeriesInfo;
                } 
            }

            mFilterItems.Clear();

            // Example: series A with products P1 and P2 gives rows A, P1, P2; with IsCheckAll
            // false and stored names {P2}, P1 is unchecked and P2 is checked.
            if(seriesInfoList.Count > 0) 
            {
                foreach (SeriesInfo seriesInfo in seriesInfoList)
                {
                    FilterSeriesItem fsi = new FilterSeriesItem(seriesInfo.p_szSeriesName);
                    mFilterItems.Add(fsi);

                    for (int j = 0; j < seriesInfo.p_szProductNames.Count; j++)
                    {
                        FilterProductItem fpi = new FilterProductItem(seriesInfo.p_szProductNames[j]);
                        fpi.IsChecked = (checkAll || checkedProduct.Contains(seriesInfo.p_szProductNames[j]));
                        mFilterItems.Add(fpi);
                    }
                }
            } 
            else
            {
                // With no series, the description is hidden and the no-filter text is shown. The
                // list is still bound but empty, so OK only shows the warning.
                TextDescription.Visibility = Visibility.Collapsed;
                TextNoFilter.Visibility = Visibility.Visible;
            }

            ListViewFilter.ItemsSource = mFilterItems;
        }

        /// <summary>
        /// Collects the checked product names and writes them back into the stored filter setting.
        /// </summary>
        private void SaveFilterSetting()
        {
            List<string> checkedProduct = new List<string>();
            bool isCheckedAllProduct = true;

            if (mFilterItems.Count > 0)
            {
                foreach (FilterItem item in mFilterItems)
                {
                    if (item.IsProduct)
                    {
                        if (item.IsChecked)
                        {
                            checkedProduct.Add(item.Text);
                        }
                        else
                        {
                            isCheckedAllProduct = false;
                        }
                    }
                }
            }
            else
            {
                // An empty list counts as all products checked.
                isCheckedAllProduct = true;
            }

            // When every product is checked, only IsCheckAll is set and CheckedProductName keeps
            // its stored value. Example: P1 checked and P2 unchecked gives IsCheckAll false and
            // CheckedProductName [P1].
            FilterSetting filter = FilterSettingUtil.GetFilterSetting();

            if (isCheckedAllProduct)
            {
                filter.IsCheckAll = true;
            }
            else
            {
                // IsCheckAll is cleared so that the checked names take effect.
                filter.IsCheckAll = false;
                filter.CheckedProductName = checkedProduct;
            }

            FilterSettingUtil.UpdateFilterSetting(filter);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitFilterSettings();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Series rows are always false, so at least one product must be checked; otherwise a
            // warning is shown and the dialog stays open.
            if(mFilterItems.Any(item => item.IsChecked))
            {
                SaveFilterSetting();
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MSG_SELECT_PRODUCT_NAME, "Downloader", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // ToList forces the deferred Select to run the lambda for every row; without it
            // nothing would be set. Heading rows ignore the write.
            mFilterItems.Select(Item =>
            {
                Item.IsChecked = true;
                return Item;
            }).ToList();
        }

        private void BtnClearAll_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as select-all, setting every product row to unchecked.
            mFilterItems.Select(Item =>
            {
                Item.IsChecked = false;
                return Item;
            }).ToList();
        }
    }

    #endregion
}
