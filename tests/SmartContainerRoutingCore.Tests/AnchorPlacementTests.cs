/*
 * Checks that AnchorPlacement.NeedsParking is false inside a 64 m square whose edges sit at -16352
 * and -16289 on both axes, and true one metre past either edge.
 */
namespace SmartContainerRouting.Core.Tests;

public class AnchorPlacementTests
{
    [Theory]
    [InlineData(-16300f, -16300f, false)]
    [InlineData(-16352f, -16289f, false)]
    [InlineData(-16288f, -16300f, true)]
    [InlineData(-16300f, -16353f, true)]
    public void NeedsParkingOutsideThe64mZoneOfThePark(float x, float z, bool expected)
    {
        Assert.Equal(expected, AnchorPlacement.NeedsParking(x, z));
    }
}
