using Xunit;

namespace GalveTor.Tests.Jobs.Premium
{
    // The store SKU rules the check prices and purchases rest on.
    public class CheckSkuRuleTests
    {
        [Theory]
        [InlineData(VehicleCheckTypeEnum.BASIC)]
        [InlineData(VehicleCheckTypeEnum.ADVANCED_DISCOUNTED)]
        [InlineData(VehicleCheckTypeEnum.SALVAGE_DISCOUNTED)]
        public void CheckLevel_RoundTripsThroughItsStoreSku(VehicleCheckTypeEnum level)
        {
            Assert.Equal(level, level.ConvertToAppStoreSku().ConvertAppStoreSkuToVehicleCheckTypeEnum());
        }

        // Calrira reports a cancelled purchase with an empty SKU, which the app's message names 'Unknown'.
        [Fact]
        public void EmptySku_IsUnknown()
        {
            Assert.Equal(VehicleCheckTypeEnum.UNKNOWN, "".ConvertAppStoreSkuToVehicleCheckTypeEnum());
        }
    }
}
