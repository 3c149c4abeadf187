/*
 * Checks that 0x01020334 splits into 1, 2 and 3 from its upper bytes, and 3 and 4 from the low
 * byte's nibbles, and that GetValue rebuilds the same value.
 */
using RENVEBEX.Model;
using Xunit;

namespace RENVEBEX.Tests
{
    public class ContensMediaDataTests
    {
        [Fact]
        public void SetValueSplitsTheFieldsAndGetValueJoinsThem()
        {
            ContensMediaData data = new ContensMediaData();

            data.SetValue(0x01020334);

            Assert.Equal(1, data.ContentsID);
            Assert.Equal(2, data.MediaSetID);
            Assert.Equal(3, data.MediaID);
            Assert.Equal(3, data.FlagMediaSelection);
            Assert.Equal(4, data.FlagMediaStatus);
            Assert.Equal(0x01020334, data.GetValue());
        }
    }
}
