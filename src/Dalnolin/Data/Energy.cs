/*
 * Energy counters where current is writable and initial and last are fixed; Player holds one.
 */
namespace Dalnolin.Data
{
    public class Energy
    {
        public int current;
        public readonly int initial;
        public readonly int last;

        public Energy(
            int current,
            int initial,
            int last)
        {
            this.current = current;
            this.initial = initial;
            this.last = last;
        }
    }
}
