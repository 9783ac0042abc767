/*
 * Pairs an Active and a Passive value set, each with life, energy and damage; only Active also has
 * a cost.
 */
namespace Dalnolin.Data
{
    public class PocketItem
    {
        public readonly PocketItem.Active active;
        public readonly PocketItem.Passive passive;

        public PocketItem(PocketItem.Active active, PocketItem.Passive passive)
        {
            this.active = active;
            this.passive = passive;
        }

    /// <summary>
    /// A nested class, so outside code names it PocketItem.Active.
    /// </summary>
    public class Active
        {
            public readonly int life;
            public readonly int energy;
            public readonly int damage;
            public readonly int cost;

            public Active(int life, int energy, int damage, int cost)
            {
                this.life = life;
                this.energy = energy;
                this.damage = damage;
                this.cost = cost;
            }
        }

        /// <summary>
        /// A nested class, so outside code names it PocketItem.Passive.
        /// </summary>
        public class Passive
        {
            public readonly int life;
            public readonly int energy;
            public readonly int damage;

            public Passive(int life, int energy, int damage)
            {
                this.life = life;
                this.energy = energy;
                this.damage = damage;
            }
        }
    }
}
