/*
 * Rating state with a current value, rank name, base value and a left amount, all readonly; User
 * and UserShort each hold one.
 */
namespace Dalnolin.Data
{
    public class Elo
    {
        public readonly int current;
        public readonly string rank;
        public readonly int baseElo;
        public readonly int left;

        public Elo(
            int current,
            string rank,
            int baseElo,
            int left)
        {
            this.current = current;
            this.rank = rank;
            this.baseElo = baseElo;
            this.left = left;
        }
    }
}
