/*
 * Pins the rank thresholds of ELOUtils at the values just below and at each boundary, so a moved
 * threshold fails a named case. GetRank gives the highest threshold reached, and the neighbour
 * lookups step one rank up or down from it.
 */
using Dalnolin.Utils;
using Xunit;

public class ELOUtilsTests
{
    [Theory]
    [InlineData(-1, "Amateur")]
    [InlineData(0, "Amateur")]
    [InlineData(999, "Amateur")]
    [InlineData(1000, "Aspirant")]
    [InlineData(1399, "Aspirant")]
    [InlineData(1400, "Adventurer")]
    [InlineData(1599, "Adventurer")]
    [InlineData(1600, "Explorer")]
    [InlineData(1799, "Explorer")]
    [InlineData(1800, "Soldier")]
    [InlineData(1999, "Soldier")]
    [InlineData(2000, "Guard")]
    [InlineData(2099, "Guard")]
    [InlineData(2100, "Warrior")]
    [InlineData(2199, "Warrior")]
    [InlineData(2200, "Captain")]
    [InlineData(2299, "Captain")]
    [InlineData(2300, "Master")]
    [InlineData(2399, "Master")]
    [InlineData(2400, "???")]
    [InlineData(5000, "???")]
    public void GetRank_IsTheHighestThresholdReached(int elo, string rank)
    {
        // Ranks change at 1000 and 1400, every 200 up to 2000, then every 100 up to 2400. Anything
        // under 1000, negatives included, is Amateur.
        Assert.Equal(rank, ELOUtils.GetRank(elo));
    }

    [Theory]
    [InlineData(5000, null)]
    [InlineData(2800, null)]
    [InlineData(2799, "???")]
    [InlineData(2300, "???")]
    [InlineData(2299, "Master")]
    [InlineData(2000, "Warrior")]
    [InlineData(1999, "Guard")]
    [InlineData(1000, "Adventurer")]
    [InlineData(999, "Aspirant")]
    [InlineData(0, "Aspirant")]
    [InlineData(-1, "Aspirant")]
    public void GetNextRank_IsOneThresholdUp_AndNullAtTheTop(int elo, string rank)
    {
        // From 2300 up to 2799 the next rank is ???, and from 2800 it is null. Any value under
        // 1000 gives Aspirant.
        Assert.Equal(rank, ELOUtils.GetNextRank(elo));
    }

    [Theory]
    [InlineData(5000, "???")]
    [InlineData(2300, "Captain")]
    [InlineData(2299, "Warrior")]
    [InlineData(1400, "Aspirant")]
    [InlineData(1399, "Amateur")]
    [InlineData(1000, "Amateur")]
    [InlineData(999, null)]
    [InlineData(0, null)]
    [InlineData(-1, null)]
    public void GetPreviousRank_IsOneThresholdDown_AndNullForAmateurs(int elo, string rank)
    {
        // At 5000 the expected previous rank is ???, and under 1000 there is none.
        Assert.Equal(rank, ELOUtils.GetPreviousRank(elo));
    }
}
