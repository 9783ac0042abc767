/*
 * Checks the text AbilityUtils.GetDescription builds from an ability's effect values, using one
 * fixed ability whose effect Describe fills in the order enemy skill, enemy damage, critical,
 * heal, damage, skill, cancel. Each nonzero effect gives one sentence, joined with newlines, and
 * all zeros give "No effect."
 */
using Dalnolin.Data;
using Xunit;

public class AbilityUtilsTests
{
    private static string Describe(int enemySkill, int enemyDamage, int critical, int heal, int damage, int skill, bool cancel) =>
        AbilityUtils.GetDescription(Mgl.I18n.Instance, new Ability("a1", "Slash", "attack", 2, 5, 7, "warrior", 1, 0, null, null,
            new AbilityEffect(enemySkill, enemyDamage, critical, heal, damage, skill, cancel)));

    [Fact]
    public void PositiveEffects_AreSentencesWithAPlusSign_InFieldOrder()
    {
        Assert.Equal(
            "Enemy skill +5.\nEnemy damage +3.\n10% chance of a critical hit.\nHeals 4 life.\nAdds 2 to its own damage.\nAdds 1 to its own skill.",
            Describe(5, 3, 10, 4, 2, 1, false));
    }

    [Fact]
    public void NegativeEffects_UseTheMinusTexts_WithTheMagnitude()
    {
        // A negative heal reads as "Loses 4 life", and the zero critical, damage and skill values
        // add no sentence.
        Assert.Equal("Enemy skill -5.\nEnemy damage -3.\nLoses 4 life.", Describe(-5, -3, 0, -4, 0, 0, false));
    }

    [Fact]
    public void CancelEffect_ComesAfterTheOtherEffects()
    {
        Assert.Equal("Enemy skill +2.\nCancels the effects of the enemy's ability.", Describe(2, 0, 0, 0, 0, 0, true));
    }

    [Fact]
    public void NoEffect_SaysSo()
    {
        Assert.Equal("No effect.", Describe(0, 0, 0, 0, 0, 0, false));
    }
}
