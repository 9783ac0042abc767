/*
 * Character class definition with id, name, base life and base energy. CreateHero matches its id
 * against the chosen class id to get the name.
 */
namespace Dalnolin.Data
{
    public class Class
    {
        public readonly string id;
        public readonly string name;
        public readonly int life;
        public readonly int energy;

        public Class(
            string id,
            string name,
            int life,
            int energy)
        {
            this.id = id;
            this.name = name;
            this.life = life;
            this.energy = energy;
        }
    }
}
