using System;
using System.IO;
using Xunit;

namespace AtokPh.Tests
{
    /// <summary>
    /// Runs MainModel against the engine's stand-in in the test's folder. The tests share its
    /// settings.txt, so they stay in this one class, which xunit runs one test at a time.
    /// </summary>
    public class MainModelTests
    {
        [Fact]
        public void UpdateWithNoHistoryGivesEmptyLists()
        {
            File.Delete("history.txt");
            var model = new MainModel();

            Assert.True(model.Update());
            Assert.Empty(model.NewRecords);
            Assert.Empty(model.OldRecords);
            Assert.Equal("0", model.NewRecordCountString);
        }

        [Fact]
        public void SettingsAreKeptByTheEngine()
        {
            var model = new MainModel();
            IntPtr engine = AtokPhDll.PH_CreateEngine();
            try
            {
                foreach (bool value in new[] { true, false })
                {
                    model.DisabledSetting = value;
                    Assert.Equal(value, model.DisabledSetting);
                    Assert.Equal(!value, AtokPhDll.PH_GetEnabledSetting(engine));

                    model.EnabledNotification = value;
                    Assert.Equal(value, model.EnabledNotification);
                }
            }
            finally
            {
                AtokPhDll.PH_DestroyEngine(engine);
            }
        }
    }
}
