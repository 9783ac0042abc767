/*
 * Match outcome holding the winner's id and the bounties given to the winner and the loser.
 */
namespace Dalnolin.Data
{
    public class GameResult
    {
        public readonly string winnerId;
        public readonly Bounty winnerBounty;
        public readonly Bounty loserBounty;

        public GameResult(string winnerId, Bounty winnerBounty, Bounty loserBounty)
        {
            this.winnerId = winnerId;
            this.winnerBounty = winnerBounty;
            this.loserBounty = loserBounty;
        }
    }
}
