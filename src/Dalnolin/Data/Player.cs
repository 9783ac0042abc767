/*
 * One player's state within a Game: user and character identity, experience, skin, abilities,
 * items, used ability ids, life, energy, class, and active and critic flags. The fields are
 * readonly, but the Life and Energy objects they point to have writable current values.
 */
namespace Dalnolin.Data
{
    public class Player
    {
        public readonly string userId;
        public readonly string username;

        public readonly string characterId;
        public readonly string characterName;
        public readonly Exp characterExp;
        public readonly int characterSkin;
        public readonly Ability[] abilities;
        public readonly Item[] items;
        public readonly string[] usedAbilities;
        public readonly Life life;
        public readonly Energy energy;
        public readonly Class characterClass;

        public readonly bool active;
        public readonly bool critic;

        /// <summary>
        /// The constructor takes characterSkin before characterExp, the reverse of the field order.
        /// </summary>
        public Player(
          string userId,
          string username,
          string characterId,
          string characterName,
          int characterSkin,
          Exp characterExp,
          Ability[] abilities,
          Item[] items,
          string[] usedAbilities,
          Life life,
          Energy energy,
          Class characterClass,
          bool active,
          bool critic)
        {
            this.userId = userId;
            this.username = username;
            this.characterId = characterId;
            this.characterName = characterName;
            this.characterSkin = characterSkin;
            this.characterExp = characterExp;
            this.abilities = abilities;
            this.items = items;
            this.usedAbilities = usedAbilities;
            this.life = life;
            this.energy = energy;
            this.characterClass = characterClass;
            this.active = active;
            this.critic = critic;
        }
    }
}
