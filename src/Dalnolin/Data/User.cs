/*
 * User account with id, username, selected character id, gold, fragments, owned abilities,
 * characters, items and arks, a Crypto and an Elo. Only characterId is writable; CreateHero counts
 * characters after saving a refreshed user.
 */
namespace Dalnolin.Data
{
    public class User
    {
        public readonly string id;
        public readonly string username;
        public string characterId;
        public readonly int gold;
        /// <summary>
        /// A long, unlike the int gold.
        /// </summary>
        public readonly long fragments;
        public readonly Ability[] abilities;
        public readonly Character[] characters;
        public readonly Item[] items;
        public readonly Ark[] arks;
        public readonly Crypto crypto;
        public readonly Elo elo;

        public User(
            string id,
            string username,
            string characterId,
            int gold,
            long fragments,
            Ability[] abilities,
            Character[] characters,
            Item[] items,
            Ark[] arks,
            Crypto crypto,
            Elo elo)
        {
            this.id = id;
            this.username = username;
            this.characterId = characterId;
            this.gold = gold;
            this.fragments = fragments;
            this.abilities = abilities;
            this.characters = characters;
            this.items = items;
            this.arks = arks;
            this.crypto = crypto;
            this.elo = elo;
        }
    }
}
