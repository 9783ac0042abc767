/*
 * Life counters where current can change and initial is fixed.
 */
namespace Dalnolin.Data
{
    public class Life
    {
        public int current;
        public readonly int initial;

        public Life(
            int current,
            int initial)
        {
            this.current = current;
            this.initial = initial;
        }
    }
}
