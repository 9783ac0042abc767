/*
 * Reward amounts of experience, gold and arkers, held by GameResult for the winner and the loser.
 */
namespace Dalnolin.Data
{
    public class Bounty
    {
        public readonly int exp;
        public readonly int gold;
        public readonly int arkers;

        public Bounty(
            int exp,
            int gold,
            int arkers)
        {
            this.exp = exp;
            this.gold = gold;
            this.arkers = arkers;
        }
    }
}
