/*
 * Compact user view with id, username, elo and a CharacterShort, used by Clan and Match.
 */
namespace Dalnolin.Data
{
    public class UserShort
    {
        public readonly string id;
        public readonly string username;
        public readonly Elo elo;
        public readonly CharacterShort character;

        /// <summary>
        /// The constructor takes character before elo, the reverse of the field order.
        /// </summary>
        public UserShort(
            string id,
            string username,
            CharacterShort character,
            Elo elo)
        {
            this.id = id;
            this.username = username;
            this.elo = elo;
            this.character = character;
        }
    }
}
