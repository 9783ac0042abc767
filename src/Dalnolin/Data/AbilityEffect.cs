/*
 * Holds seven readonly ability modifiers: enemySkill, enemyDamage, criticalProbability, heal,
 * damage, skill and cancelEffect. Equals and GetHashCode both use all seven, and equality requires
 * the exact AbilityEffect type.
 */
namespace Dalnolin.Data
{
    public class AbilityEffect
    {
        public readonly int enemySkill;
        public readonly int enemyDamage;
        public readonly int criticalProbability;
        public readonly int heal;
        public readonly int damage;
        public readonly int skill;
        public readonly bool cancelEffect;

        public AbilityEffect(
            int enemySkill,
            int enemyDamage,
            int criticalProbability,
            int heal,
            int damage,
            int skill,
            bool cancelEffect)
        {
            this.enemySkill = enemySkill;
            this.enemyDamage = enemyDamage;
            this.criticalProbability = criticalProbability;
            this.heal = heal;
            this.damage = damage;
            this.skill = skill;
            this.cancelEffect = cancelEffect;
        }

        public override bool Equals(object obj)
        {

            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter reference is equals
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // If parameter is not an AbilityEffect return false.
            if (obj.GetType() != typeof(AbilityEffect))
            {
                return false;
            }

            AbilityEffect p = obj as AbilityEffect;

            // Return true if the fields match:
            return (this.enemySkill == p.enemySkill)
                && (this.enemyDamage == p.enemyDamage)
                && (this.criticalProbability == p.criticalProbability)
                && (this.heal == p.heal)
                && (this.damage == p.damage)
                && (this.skill == p.skill)
                && (this.cancelEffect == p.cancelEffect);
        }

        public override int GetHashCode()
        {
            // XOR of all seven hashes, where an int hashes to itself and a bool to 1 or 0. Equal
            // values cancel, so heal 2 and damage 2 together add nothing to the hash.
            return this.enemySkill.GetHashCode() ^
            this.enemyDamage.GetHashCode() ^
            this.criticalProbability.GetHashCode() ^
            this.heal.GetHashCode() ^
            this.damage.GetHashCode() ^
            this.skill.GetHashCode() ^
            this.cancelEffect.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("[AbilityEffect: enemySkill={0}, enemyDamage={1}, criticalProbability={2}, heal={3}, damage={4}, skill={5}, cancelEffect={6}]", enemySkill, enemyDamage, criticalProbability, heal, damage, skill, cancelEffect);
        }

    }
}
