/*
 * Holds an ability's cost, skill, damage, class and level requirements, rarity, optional buy and
 * sell prices and an AbilityEffect. Only skill and damage are writable. Equals and GetHashCode
 * compare by value over the same scalar fields and leave effect out, so two abilities that differ
 * only in effect are equal and hash alike.
 */
namespace Dalnolin.Data
{
    public class Ability
    {

        public readonly string id;
        public readonly string name;
        public readonly string type;
        public readonly int cost;
        public int skill;
        public int damage;
        public readonly string characterClassId;
        public readonly int requiredLevel;
        public readonly int rarity;
        /// <summary>
        /// Null means no buy price; nullable comparison in Equals treats two nulls as equal.
        /// </summary>
        public readonly int? buyPrice;
        public readonly int? sellPrice;
        public readonly AbilityEffect effect;

        public Ability(
            string id,
            string name,
            string type,
            int cost,
            int skill,
            int damage,
            string characterClassId,
            int requiredLevel,
            int rarity,
            int? buyPrice,
            int? sellPrice,
            AbilityEffect effect)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            this.cost = cost;
            this.skill = skill;
            this.damage = damage;
            this.characterClassId = characterClassId;
            this.requiredLevel = requiredLevel;
            this.rarity = rarity;
            this.buyPrice = buyPrice;
            this.sellPrice = sellPrice;
            this.effect = effect;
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

            // If parameter is not an Ability return false.
            if (obj.GetType() != typeof(Ability))
            {
                return false;
            }

            // The cast cannot give null here because the type check above passed.
            Ability p = obj as Ability;

            // Return true if the fields match:
            return (this.id == p.id)
                && (this.name == p.name)
                && (this.type == p.type)
                && (this.cost == p.cost)
                && (this.skill == p.skill)
                && (this.damage == p.damage)
                && (this.characterClassId == p.characterClassId)
                && (this.requiredLevel == p.requiredLevel)
                && (this.rarity == p.rarity)
                && (this.buyPrice == p.buyPrice)
                && (this.sellPrice == p.sellPrice);
        }

        public override int GetHashCode()
        {
            // XOR of each field's hash, with 0 for a null string or a null price. Because XOR
            // ignores order, cost 3 with skill 5 hashes the same as cost 5 with skill 3.
            return (this.id != null ? this.id.GetHashCode() : 0) ^
            (this.name != null ? this.name.GetHashCode() : 0) ^
            (this.type != null ? this.type.GetHashCode() : 0) ^
            this.cost.GetHashCode() ^
            this.skill.GetHashCode() ^
            this.damage.GetHashCode() ^
            (this.characterClassId != null ? this.characterClassId.GetHashCode() : 0) ^
            this.requiredLevel.GetHashCode() ^
            this.rarity.GetHashCode() ^
            this.buyPrice.GetHashCode() ^
            this.sellPrice.GetHashCode();
        }

        public override string ToString()
        {
            // The effect is printed through its own ToString.
            return string.Format("[Ability: id={0}, name={1}, type={2}, cost={3}, skill={4}, damage={5}, characterClassId={6}, requiredLevel={7}, rarity={8}, buyPrice={9}, sellPrice={10}, effect={11}]", id, name, type, cost, skill, damage, characterClassId, requiredLevel, rarity, buyPrice, sellPrice, effect);
        }

    }
}
