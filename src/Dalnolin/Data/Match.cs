/*
 * Ties an id and an amount to a UserShort.
 */
namespace Dalnolin.Data
{
    public class Match
    {
        public readonly string id;
        public readonly int amount;
        public readonly UserShort user;

        public Match(string id, int amount, UserShort user)
        {
            this.id = id;
            this.amount = amount;
            this.user = user;
        }
    }
}
