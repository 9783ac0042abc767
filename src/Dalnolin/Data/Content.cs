namespace Dalnolin.Data
{
    /// <summary>
    /// Counts of normal and rare rewards in a chest.
    /// </summary>
    public class Content
    {
        public readonly int normal;
        public readonly int rare;

        public Content(
            int normal,
            int rare)
        {
            this.normal = normal;
            this.rare = rare;
        }

        public override string ToString()
        {
            return string.Format("[Content: normal={0}, rare={1}]", normal, rare);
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

            // If parameter is not a Content return false.
            if (obj.GetType() != typeof(Content))
            {
                return false;
            }

            // Return true if the fields match:
            Content p = obj as Content;

            // Both counts must match; the hash XORs them, so swapped counts such as 2 and 5 versus
            // 5 and 2 hash alike.
            return (this.normal == p.normal)
                && (this.rare == p.rare);
        }

        public override int GetHashCode()
        {
            return this.normal.GetHashCode() ^ this.rare.GetHashCode();
        }

    }
}
