/*
 * Order record linking a user and an object to a type and a sell price.
 */
namespace Dalnolin.Data
{
    public class Order
    {
        public readonly string id;
        public readonly string userId;
        public readonly string objectId;
        public readonly string type;
        public readonly double sellPrice;

        public Order(
          string id,
          string userId,
          string objectId,
          string type,
          double sellPrice)
        {
            this.id = id;
            this.userId = userId;
            this.objectId = objectId;
            this.type = type;
            // The price is stored divided by 10^8, so 150000000 becomes 1.5; ToString shows the
            // divided value.
            this.sellPrice = sellPrice / 100000000.0;
        }

        public override string ToString()
        {
            return "{id:" + id + ", userId:" + userId + ", objectId:" + objectId + ", type:" + type + ", sellPrice:" + sellPrice + "}";
        }
    }
}
