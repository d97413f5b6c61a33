/*
 * Checks that DataManager.FixSettings stores a value unlike the given text, that RepairValue turns
 * it back, and that an empty string stays empty.
 */
using WPTools;
using Xunit;

namespace ADUserWebpart.Tests
{
    public class DataManagerTests
    {
        [Fact]
        public void RepairValueGivesBackWhatFixSettingsStores()
        {
            DataManager oManager = new DataManager();
            string sStored = oManager.FixSettings("Admin-Pass1");

            Assert.NotEqual("Admin-Pass1", sStored);
            Assert.Equal("Admin-Pass1", oManager.RepairValue(sStored));
            Assert.Equal("", oManager.RepairValue(""));
        }
    }
}
