/*
 * Pairs the abilities and items held in an ark. Equals compares the two arrays by reference, not
 * element by element, so contents built from separate arrays with the same elements are unequal.
 * GetHashCode likewise hashes the array references.
 */
namespace Dalnolin.Data
{
    public class ArkContent
    {
        public readonly Ability[] abilities;
        public readonly Item[] items;

        public ArkContent(
            Ability[] abilities,
            Item[] items)
        {
            this.abilities = abilities;
            this.items = items;
        }

        public override string ToString()
        {
            // Arrays format as their type name, not their elements.
            return string.Format("[ArkContent: abilities={0}, items={1}]", abilities, items);
        }


        public override bool Equals(object obj)
        {

            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // If parameter reference is equals
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // If parameter is not an ArkContent return false.
            if (obj.GetType() != typeof(ArkContent))
            {
                return false;
            }

            // Return true if the fields match:
            ArkContent p = obj as ArkContent;

            return (this.abilities == p.abilities)
                && (this.items == p.items);
        }

        public override int GetHashCode()
        {
            return (this.abilities != null ? this.abilities.GetHashCode() : 0) ^
            (this.items != null ? this.items.GetHashCode() : 0);
        }
    }
}
