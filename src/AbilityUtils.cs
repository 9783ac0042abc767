/// <summary>
/// Builds a localized, multi-line description of an ability's effect. Each nonzero effect field
/// adds one sentence from a translation key, in a fixed order, and each sentence ends with a period
/// and a newline. Enemy skill, enemy damage and heal use the "Positive" key for positive values;
/// for negative values they pass the absolute value to the plain key. The other fields always use a
/// single key.
/// </summary>
public class AbilityUtils {
	public static string GetDescription(Mgl.I18n i18n, Dalnolin.Data.Ability ability) {
		string result = string.Empty;
		Dalnolin.Data.AbilityEffect effect = ability.effect;

		if (effect.enemySkill != 0)
		{
			if (effect.enemySkill > 0)
			{
				result += string.Format(i18n.__("enemySkillEffectPositive"), effect.enemySkill);
			}
			else
			{
				result += string.Format(i18n.__("enemySkillEffect"), System.Math.Abs(effect.enemySkill));
			}
			result += ".\n";
		}
		if (effect.enemyDamage != 0)
		{
			if (effect.enemyDamage > 0)
			{
				result += string.Format(i18n.__("enemyDamageEffectPositive"), effect.enemyDamage);
			}
			else
			{
				result += string.Format(i18n.__("enemyDamageEffect"), System.Math.Abs(effect.enemyDamage));
			}
			result += ".\n";
		}
		if (effect.criticalProbability != 0)
		{
			result += string.Format(i18n.__("criticalProbabilityEffect"), effect.criticalProbability);
			result += ".\n";
		}
		if (effect.heal != 0)
		{
			if (effect.heal > 0)
			{
				result += string.Format(i18n.__("healEffectPositive"), effect.heal);
			}
			else
			{
				result += string.Format(i18n.__("healEffect"), System.Math.Abs(effect.heal));
			}
			result += ".\n";
		}
		if (effect.damage != 0)
		{
			result += string.Format(i18n.__("damageEffect"), effect.damage);
			result += ".\n";
		}
		if (effect.skill != 0)
		{
			result += string.Format(i18n.__("skillEffect"), effect.skill);
			result += ".\n";
		}

		if (effect.cancelEffect)
		{
			result += i18n.__("cancelEffect");
			result += ".\n";
		}

		// When no field added a sentence, the noEffect sentence is used instead.
		if (result == string.Empty)
		{
			result = i18n.__("noEffect");
			result += ".\n";
		}

		// Removes the break after the last sentence, so an ability with heal 5 and damage 3 yields
		// two lines and the second has no trailing newline.
		return result.TrimEnd(new char[] { '\r', '\n' });
	}
}
