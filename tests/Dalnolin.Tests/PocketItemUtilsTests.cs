/*
 * Checks that PocketItemUtils.GetByName looks up a pocket item's active and passive stats by its
 * display name, and gives all zeros for a name it does not know.
 */
using Dalnolin.Utils;
using Xunit;

public class PocketItemUtilsTests
{
    [Fact]
    public void GetByName_KnownName_GivesItsStats()
    {
        var item = PocketItemUtils.GetByName("Moon fragment");

        Assert.Equal((21, 0, 0, 25), (item.active.life, item.active.energy, item.active.damage, item.active.cost));
        Assert.Equal((4, 0, 0), (item.passive.life, item.passive.energy, item.passive.damage));
    }

    [Fact]
    public void GetByName_UnknownName_GivesAllZeroStats()
    {
        // Iron sword is sold as an item, not as a pocket stone, so it has no entry here.
        var item = PocketItemUtils.GetByName("Iron sword");

        Assert.Equal((0, 0, 0, 0), (item.active.life, item.active.energy, item.active.damage, item.active.cost));
        Assert.Equal((0, 0, 0), (item.passive.life, item.passive.energy, item.passive.damage));
    }
}
