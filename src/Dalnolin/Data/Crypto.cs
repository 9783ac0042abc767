/*
 * Holds an address and a key as two readonly strings, as part of User.
 */
namespace Dalnolin.Data
{
    public class Crypto
    {
        public readonly string address;
        public readonly string key;

        public Crypto(
            string address,
            string key)
        {
            this.address = address;
            this.key = key;
        }
    }
}
