/*
 * Readonly item record with life and energy values, class and level requirements, rarity and
 * optional buy and sell prices. Equals and GetHashCode compare by value over all ten fields, with
 * an exact type check.
 */
namespace Dalnolin.Data
{
    public class Item
    {
        public readonly string id;
        public readonly string name;
        public readonly string type;
        public readonly int life;
        public readonly int energy;
        public readonly string characterClassId;
        public readonly int requiredLevel;
        public readonly int rarity;
        /// <summary>
        /// Null means no price; null equals null in Equals and hashes to 0.
        /// </summary>
        public readonly int? buyPrice;
        public readonly int? sellPrice;

        public Item(
            string id,
            string name,
            string type,
            int life,
            int energy,
            string characterClassId,
            int requiredLevel,
            int rarity,
            int? buyPrice,
            int? sellPrice)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            this.life = life;
            this.energy = energy;
            this.characterClassId = characterClassId;
            this.requiredLevel = requiredLevel;
            this.rarity = rarity;
            this.buyPrice = buyPrice;
            this.sellPrice = sellPrice;
        }

        public override string ToString()
        {
            // A null price prints as an empty string in this concatenation.
            return "{id:" + id + ", name:" + name + ", type:" + type + ", life:" + life + ", energy:" + energy + " ,characterClassId:" + characterClassId + ", requiredLevel:" + requiredLevel + ", rarity:" + rarity + "buyPrice:" + buyPrice + "sellPrice:" + sellPrice + "}";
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

            // If parameter is not an Item return false.
            if (obj.GetType() != typeof(Item))
            {
                return false;
            }

            // Return true if the fields match:
            Item p = obj as Item;

            return (this.id == p.id)
                && (this.name == p.name)
                && (this.type == p.type)
                && (this.life == p.life)
                && (this.energy == p.energy)
                && (this.characterClassId == p.characterClassId)
                && (this.requiredLevel == p.requiredLevel)
                && (this.rarity == p.rarity)
                && (this.buyPrice == p.buyPrice)
                && (this.sellPrice == p.sellPrice);
        }

        public override int GetHashCode()
        {
            // Null strings add 0, and an int hashes to itself. So life 4 with energy 4 cancel to
            // 0, and life 4 with energy 6 hashes the same as life 6 with energy 4.
            return (this.id != null ? this.id.GetHashCode() : 0) ^
            (this.name != null ? this.name.GetHashCode() : 0) ^
            (this.type != null ? this.type.GetHashCode() : 0) ^
            this.life.GetHashCode() ^
            this.energy.GetHashCode() ^
            (this.characterClassId != null ? this.characterClassId.GetHashCode() : 0) ^
            this.requiredLevel.GetHashCode() ^
            this.rarity.GetHashCode() ^
            this.buyPrice.GetHashCode() ^
            this.sellPrice.GetHashCode();
        }
    }
}
