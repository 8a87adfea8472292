/*
 * Checks how MigrateDisplayInfo turns a byte count into a time estimate. The estimate is kept in
 * whole seconds, shown as hours, minutes and seconds, and announced through PropertyChanged. The
 * text can be parsed back, and sizes are printed in the largest unit of at least one.
 */
using System.Collections.Generic;
using PCMigrater;
using Xunit;

namespace Program.Tests.PCMigrater
{
    public class MigrateDisplayInfoTests
    {
        [Fact]
        public void MigrateBytes_SetsTheTimeEstimate_ShownAsHoursMinutesSeconds()
        {
            MigrateDisplayInfo info = new MigrateDisplayInfo();
            List<string> raised = new List<string>();
            info.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            // 3723 seconds' worth of bytes plus one more byte rounds up to 3724 seconds, which is
            // 1 hour, 2 minutes and 4 seconds.
            info.migrateBytes = 3723 * MigrateDisplayInfo.EstimatedBytesPerSecond + 1;

            Assert.Equal(3724, info.MigrateTimeSeconds);
            Assert.Equal("1小时2分4秒", info.MigrateTime);
            Assert.Contains("MigrateTime", raised);
        }

        [Fact]
        public void MigrateTime_IsSetBackFromItsOwnForm()
        {
            MigrateDisplayInfo info = new MigrateDisplayInfo();
            info.migrateBytes = 61 * MigrateDisplayInfo.EstimatedBytesPerSecond;

            // Setting the formatted text must parse back to the same count, here 61 seconds.
            info.MigrateTime = info.MigrateTime;
            Assert.Equal(61, info.MigrateTimeSeconds);
        }

        [Theory]
        [InlineData(1023L, "1023B")]
        [InlineData(1536L, "1.5KB")]
        public void Bytes2String_UsesTheLargestUnitOfAtLeastOne(long size, string expected)
        {
            Assert.Equal(expected, MigrateDisplayInfo.Bytes2String(size));
        }
    }
}
