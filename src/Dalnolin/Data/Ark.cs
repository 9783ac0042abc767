namespace Dalnolin.Data
{
    /// <summary>
    /// Chest record priced in buyPrice units of the buyWith currency.
    /// </summary>
    public class Ark
    {
        public readonly string id;
        public readonly string name;
        public readonly string type;
        public readonly Content content;
        public readonly double buyPrice;
        public readonly string buyWith;

        public Ark(
            string id,
            string name,
            string type,
            Content content,
            double buyPrice,
            string buyWith)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            this.content = content;
            this.buyPrice = buyPrice;
            this.buyWith = buyWith;
        }

        public override string ToString()
        {
            return string.Format("[Ark: id={0}, name={1}, type={2}, content={3}, buyPrice={4}, buyWith={5}]", id, name, type, content, buyPrice, buyWith);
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

            // If parameter is not an Ark return false.
            if (obj.GetType() != typeof(Ark))
            {
                return false;
            }

            // Return true if the fields match:
            Ark p = obj as Ark;

            return (this.id == p.id)
                && (this.name == p.name)
                && (this.type == p.type)
                && (this.content == p.content)
                && (this.buyPrice == p.buyPrice)
                && (this.buyWith == p.buyWith);
        }

        /// <summary>
        /// XOR of the same fields Equals uses, so Arks that Equals calls equal hash alike; a null
        /// field adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.id != null ? this.id.GetHashCode() : 0) ^
            (this.name != null ? this.name.GetHashCode() : 0) ^
            (this.type != null ? this.type.GetHashCode() : 0) ^
            (this.content != null ? this.content.GetHashCode() : 0) ^
            this.buyPrice.GetHashCode() ^
            (this.buyWith != null ? this.buyWith.GetHashCode() : 0);
        }
    }
}
