/*
 * A smaller character view without abilities, referenced from UserShort.
 */
namespace Dalnolin.Data
{
    public class CharacterShort
    {
        public readonly string id;
        public readonly string name;
        public readonly string classId;
        public readonly Item[] items;
        public readonly int life;
        public readonly int energy;
        public readonly Exp exp;
        public readonly int skin;

        /// <summary>
        /// Unlike Character's constructor, skin comes last here and energy precedes life, so
        /// arguments must follow this order.
        /// </summary>
        public CharacterShort(
            string id,
            string name,
            string classId,
            Item[] items,
            Exp exp,
            int energy,
            int life,
            int skin)
        {
            this.id = id;
            this.name = name;
            this.classId = classId;
            this.items = items;
            this.exp = exp;
            this.skin = skin;
            this.energy = energy;
            this.life = life;
        }

        public override string ToString()
        {
            return "{id:" + id + ", name:" + name + ", classId:" + classId + ", items:" + items + ", exp:" + exp + ", skin:" + skin + ", energy:" + energy + ", life:" + life + "}";
        }
    }
}
