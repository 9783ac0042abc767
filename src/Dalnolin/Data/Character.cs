/*
 * Full character record with identity, class id, abilities, items, experience, skin, energy and
 * life, all readonly. User.characters holds these, and CreateHero checks its length after saving a
 * refreshed user.
 */
namespace Dalnolin.Data
{
    public class Character
    {
        public readonly string id;
        public readonly string name;
        public readonly string classId;
        public readonly Ability[] abilities;
        public readonly Item[] items;
        public readonly Exp exp;
        public readonly int skin;
        public readonly int energy;
        public readonly int life;

        public Character(
            string id,
            string name,
            string classId,
            Ability[] abilities,
            Item[] items,
            Exp exp,
            int skin,
            int energy,
            int life)
        {
            this.id = id;
            this.name = name;
            this.classId = classId;
            this.abilities = abilities;
            this.items = items;
            this.exp = exp;
            this.skin = skin;
            this.energy = energy;
            this.life = life;
        }

        public override string ToString()
        {
            // The arrays and exp are concatenated through their ToString, so they appear as type
            // names rather than contents.
            return "{id:" + id + ", name:" + name + ", classId:" + classId + ", abilities:" + abilities + ", items:" + items + ", exp:" + exp + ", skin:" + skin + ", energy:" + energy + ", life:" + life + "}";
        }
    }
}
