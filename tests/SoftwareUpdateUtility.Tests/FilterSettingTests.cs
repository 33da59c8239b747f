/*
 * Tests that a FilterSetting keeps every value through a write and a read of filtersetting.xml,
 * and that IsNeedResetSetting reports a change only when the series' product names differ.
 */
using System.Collections.Generic;
using Xunit;

namespace SoftwareUpdateUtility.Tests
{
    public class FilterSettingTests
    {
        /// <summary>
        /// Builds one series named "TD series", so two calls with the same names give separate but
        /// equal FilterInfo objects.
        /// </summary>
        private static FilterInfo MakeFilterInfo(params string[] productNames)
        {
            FilterInfo info = new FilterInfo();
            SeriesInfo series = new SeriesInfo();
            series.p_szSeriesName = "TD series";
            series.p_szProductNames = new List<string>(productNames);
            info.SeriesInfo.Add(series);
            return info;
        }

        [Fact]
        public void Setting_IsKeptThroughFilterSettingFile()
        {
            // UpdateFilterSetting opens the file with FileMode.Create, which needs the History
            // folder to exist.
            DownloaderWorkDir.InitDirectories();
            FilterSetting setting = new FilterSetting();
            setting.FilterInfo = MakeFilterInfo("TD-1000", "TD-2000");
            setting.UseFilter = true;
            // Each value is the opposite of its constructor default (IsCheckAll true, the others
            // false or empty), so the read-back proves it came from the file.
            setting.IsCheckAll = false;
            setting.CheckedProductName = new List<string> { "TD-2000" };
            setting.ShowManual = true;
            setting.HideOldItems = true;

            FilterSettingUtil.UpdateFilterSetting(setting);
            FilterSetting read = FilterSettingUtil.GetFilterSetting();

            Assert.True(read.FilterInfo.Equals(setting.FilterInfo));
            Assert.True(read.UseFilter);
            Assert.False(read.IsCheckAll);
            Assert.Equal(new[] { "TD-2000" }, read.CheckedProductName);
            Assert.True(read.ShowManual);
            Assert.True(read.HideOldItems);
        }

        [Fact]
        public void IsNeedResetSetting_OnlyForChangedSeries()
        {
            FilterSetting setting = new FilterSetting();
            setting.FilterInfo = MakeFilterInfo("TD-1000", "TD-2000");

            // The same names in new objects need no reset; changing one product name, TD-2000 to
            // TD-3000, does.
            Assert.False(setting.IsNeedResetSetting(MakeFilterInfo("TD-1000", "TD-2000")));
            Assert.True(setting.IsNeedResetSetting(MakeFilterInfo("TD-1000", "TD-3000")));
        }
    }
}
