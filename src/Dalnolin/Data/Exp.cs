/*
 * Experience state with current amount, amount left, level and a base value, all readonly.
 * Character, CharacterShort and Player each hold one.
 */
namespace Dalnolin.Data
{
    public class Exp
    {
        public readonly int current;
        public readonly int left;
        public readonly int level;
        public readonly int baseExp;

        public Exp(
            int current,
            int left,
            int level,
            int baseExp)
        {
            this.current = current;
            this.left = left;
            this.level = level;
            this.baseExp = baseExp;
        }
    }
}
