/*
 * Persists the login session and cached server responses in Unity's PlayerPrefs, and rebuilds game
 * data objects from them. Each Save method writes one raw string (mostly JSON text from the API)
 * or number under a fixed key. The matching Retrieve method reads that key back, parses it with
 * Newtonsoft.Json and maps fields by position into Data types such as User, Clan and Order, using
 * GameUtils for nested items, abilities, arks and notifications. The class holds no fields, so
 * every instance shares the same PlayerPrefs store. A Retrieve call needs its Save to have run
 * first with JSON of the expected shape, because a missing key or field makes parsing or casting
 * throw rather than return defaults. The exceptions are empty notifications and null ranking
 * characters, which are handled explicitly.
 */
using Dalnolin.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dalnolin.Utils
{
    /// <summary>
    /// Class that handles the process of saving and loading the user data (authorization)
    /// </summary>
    public class UserStorage
    {
        /// <summary>
        /// Has nothing to set up: all state lives in PlayerPrefs, so any instance reads and writes
        /// the same stored values.
        /// </summary>
        public UserStorage() { }

        /// <summary>
        /// Saves the authorization token
        /// </summary>
        /// <param name="token">Authorization token</param>
        public void SaveToken(string token)
        {
            // Overwrites any earlier token under the "Authorization" key; Logout clears it by
            // writing an empty string rather than deleting the key.
            PlayerPrefs.SetString("Authorization", token);
        }

        /// <summary>
        /// Retrieves saved authorization token
        /// </summary>
        /// <returns>Authorization token</returns>
        public string RetrieveToken()
        {
            // Returns whatever was last stored; after Logout, or if nothing was ever saved,
            // PlayerPrefs returns an empty string, so an empty result means no token is held.
            return PlayerPrefs.GetString("Authorization");
        }

        /// <summary>
        /// Deletes the saved authorization token.
        /// Results in the user being logged out
        /// </summary>
        public void Logout()
        {
            // Only the token and its expiration are reset; user info, balance and the cached API
            // arrays stay stored until the next Save calls overwrite them.
            SaveToken(string.Empty);
            SaveTokenExpiration(0);
        }

        /// <summary>
        /// Saves the token expiration time (in milisseconds)
        /// </summary>
        /// <param name="tokenExpiration">Token expiration time (in milisseconds)</param>
        public void SaveTokenExpiration(double tokenExpiration)
        {
            // PlayerPrefs has no double setter, so the value is narrowed to float for storage, and
            // RetrieveTokenExpiration widens it back to double.
            PlayerPrefs.SetFloat("AuthExp", (float)tokenExpiration);
        }

        /// <summary>
        /// Retrieves the token expiration time (in milisseconds)
        /// </summary>
        /// <returns>Token expiration time (in milisseconds)</returns>
        public double RetrieveTokenExpiration()
        {
            // Yields 0 when no expiration was ever stored, the same value Logout writes.
            return PlayerPrefs.GetFloat("AuthExp");
        }

        /// <summary>
        /// Saves the user info
        /// </summary>
        /// <param name="userInfo">User info (from API)</param>
        public void SaveUserInfo(string userInfo)
        {
            // Stored as the raw API text; RetrieveUserInfo parses it again on every call instead
            // of keeping a User object, so a later save shows up on the next retrieve.
            PlayerPrefs.SetString("UserInfo", userInfo);
        }

        public void SaveDalnolinBalance(string balanceInfo)
        {
            // Stores the balance text as given under "BalanceInfo"; no method in this class reads
            // it back.
            PlayerPrefs.SetString("BalanceInfo", balanceInfo);
        }

        /// <summary>
        /// Maps one character JSON object to a Character by position, so the argument order must
        /// match the constructor: exp is read as current, left, level, base, and skin comes before
        /// energy and life. Absent string fields read as null, but a missing numeric field or a
        /// missing "exp" object makes the cast or the indexer throw.
        /// </summary>
        public static Character GetCharacterFromJson(JContainer character) =>
            new Character(
                (string)character["id"],
                (string)character["name"],
                (string)character["classId"],
                GameUtils.GetAbilitiesFromJson((JArray)character["abilities"]),
                GameUtils.GetItemsFromJson((JArray)character["items"]),
                new Exp(
                    (int)character["exp"]["current"],
                    (int)character["exp"]["left"],
                    (int)character["exp"]["level"],
                    (int)character["exp"]["base"]
                ),
                (int)character["skin"],
                (int)character["energy"],
                (int)character["life"]
            );

        /// <summary>
        /// Retrieves saved user info
        /// </summary>
        /// <returns>User object</returns>
        public User RetrieveUserInfo()
        {
            // Parses the whole stored user document; a missing key gives an empty string, so
            // calling this before SaveUserInfo makes the parse throw.
            JToken userInfo = JToken.Parse(PlayerPrefs.GetString("UserInfo"));

            Ability[] abilities = GameUtils.GetAbilitiesFromJson((JArray)userInfo["abilities"]);

            // Only sized here from the count of "characters"; the loop below fills one slot per
            // element, in stored order.
            Character[] characters = new Character[((JArray)userInfo["characters"]).Count];

            Item[] items = GameUtils.GetItemsFromJson((JArray)userInfo["items"]);

            Ark[] arks = GameUtils.GetArksFromJson((JArray)userInfo["arks"]);

            int i = 0;

            // i tracks the slot for each character, so with three stored characters the array ends
            // up holding slots 0, 1 and 2, and no slot is left null.
            foreach (JContainer character in userInfo["characters"])
            {
                characters[i] = GetCharacterFromJson(character);

                i++;
            }

            // gold is cast to int and fragments to long, so a fragments value beyond int range
            // still converts, while a gold value beyond int range makes the cast throw. Elo takes
            // current, rank, base and left in that positional order.
            return new User(
                (string)userInfo["id"],
                (string)userInfo["username"],
                (string)userInfo["characterId"],
                (int)userInfo["gold"],
                (long)userInfo["fragments"],
                abilities,
                characters,
                items,
                arks,
                new Crypto(
                    (string)userInfo["crypto"]["address"],
                    (string)userInfo["crypto"]["key"]
                ),
                new Elo(
                    (int)userInfo["elo"]["current"],
                    (string)userInfo["elo"]["rank"],
                    (int)userInfo["elo"]["base"],
                    (int)userInfo["elo"]["left"]
                )
            );
        }

        /// <summary>
        /// Saves the class array info
        /// </summary>
        /// <param name="classes">Class array (from API)</param>
        public void SaveClasses(string classes)
        {
            // This and the following Save methods only write text and never check that it is valid
            // JSON, so a bad value only surfaces when the matching Retrieve method parses it.
            PlayerPrefs.SetString("Classes", classes);
        }

        /// <summary>
        /// Saves the item array info
        /// </summary>
        /// <param name="items">item array (from API)</param>
        public void SaveItems(string items)
        {
            PlayerPrefs.SetString("Items", items);
        }

        /// <summary>
        /// Saves the ability array info
        /// </summary>
        /// <param name="abilities">Ability array (from API)</param>
        public void SaveAbilities(string abilities)
        {
            PlayerPrefs.SetString("Abilities", abilities);
        }

        /// <summary>
        /// Saves the price array info
        /// </summary>
        /// <param name="prices">Price array (from API)</param>
        public void SavePrices(string prices)
        {
            PlayerPrefs.SetString("Prices", prices);
        }

        /// <summary>
        /// Saves the shop item array info
        /// </summary>
        /// <param name="items">Shop item array (from API)</param>
        public void SaveShopItems(string items)
        {
            // Kept under its own key, apart from "Items", so the shop listing and the general item
            // list are stored and retrieved independently.
            PlayerPrefs.SetString("ShopItems", items);
        }

        /// <summary>
        /// Saves the shop ability array info
        /// </summary>
        /// <param name="abilities">Shop ability array (from API)</param>
        public void SaveShopAbilities(string abilities)
        {
            // Stored apart from "Abilities" for the same reason; RetrieveShopAbilities reads only
            // this key.
            PlayerPrefs.SetString("ShopAbilities", abilities);
        }

        /// <summary>
        /// Saves the shop ark array info
        /// </summary>
        /// <param name="arks">Shop ark array (from API)</param>
        public void SaveShopArks(string arks)
        {
            PlayerPrefs.SetString("ShopArks", arks);
        }

        /// <summary>
        /// Saves the ranking array info
        /// </summary>
        /// <param name="ranking">Ranking array (from API)</param>
        public void SaveRanking(string ranking)
        {
            PlayerPrefs.SetString("Ranking", ranking);
        }


        /// <summary>
        /// Saves the clans array info
        /// </summary>
        /// <param name="clans">Clans array (from API)</param>
        public void SaveClans(string clans)
        {
            PlayerPrefs.SetString("Clans", clans);
        }


        /// <summary>
        /// Saves the orders array info
        /// </summary>
        /// <param name="orders">Orders array (from API)</param>
        public void SaveOrders(string orders)
        {
            PlayerPrefs.SetString("Orders", orders);
        }

        public void SaveNotifications(string notifications)
        {
            // Storing an empty string here makes RetrieveNotifications return null instead of
            // parsing.
            PlayerPrefs.SetString("Notifications", notifications);
        }


        /// <summary>
        /// Retrieves saved class info
        /// </summary>
        /// <returns>Class array</returns>
        public Class[] RetrieveClasses()
        {
            // The stored text must be a bare JSON array; an object or empty text here makes the
            // parse throw.
            JArray classes = JArray.Parse(PlayerPrefs.GetString("Classes"));

            Class[] result = new Class[classes.Count];

            int i = 0;
            // SelectToken with a plain name reads the same direct property as the indexer used
            // elsewhere; each class entry needs integer life and energy values, or the cast
            // throws.
            foreach (JContainer _class in classes)
            {
                result[i] = new Class(
                    (string)_class.SelectToken("id"),
                    (string)_class.SelectToken("name"),
                    (int)_class.SelectToken("life"),
                    (int)_class.SelectToken("energy")
                );

                i++;
            }

            return result;
        }

        /// <summary>
        /// Retrieves saved shop item info
        /// </summary>
        /// <returns>Shop item array</returns>
        public Item[] RetrieveShopItems()
        {
            // Parsing of each entry goes through GameUtils, the same mapper used for user and
            // character items, so shop entries must have that shape.
            JArray items = JArray.Parse(PlayerPrefs.GetString("ShopItems"));

            return GameUtils.GetItemsFromJson(items);
        }

        /// <summary>
        /// Retrieves saved shop ability info
        /// </summary>
        /// <returns>Shop ability array</returns>
        public Ability[] RetrieveShopAbilities()
        {
            // Uses the same GameUtils mapper as the user's and the general ability lists.
            JArray abilities = JArray.Parse(PlayerPrefs.GetString("ShopAbilities"));

            return GameUtils.GetAbilitiesFromJson(abilities);
        }

        /// <summary>
        /// Retrieves saved shop ark info
        /// </summary>
        /// <returns>Shop ark array</returns>
        public Ark[] RetrieveShopArks()
        {
            JArray arks = JArray.Parse(PlayerPrefs.GetString("ShopArks"));

            return GameUtils.GetArksFromJson(arks);
        }


        /// <summary>
        /// Retrieves saved item info
        /// </summary>
        /// <returns>Item array</returns>
        public Item[] RetrieveItems()
        {
            JArray items = JArray.Parse(PlayerPrefs.GetString("Items"));

            return GameUtils.GetItemsFromJson(items);
        }

        public Dictionary<string, double> RetrievePrices()
        {
            JToken prices = JToken.Parse(PlayerPrefs.GetString("Prices"));
            // Only these four names are copied: extra properties in the stored object are ignored,
            // and a missing one makes its double cast throw, so a returned dictionary always has
            // exactly these four keys.
            Dictionary<string, double> result = new Dictionary<string, double>(){
                { "arkx1",                  (double)prices["arkx1"] },
                { "newClan",                (double)prices["newClan"] },
                { "newHeroSlot",            (double)prices["newHeroSlot"] },
                { "singleplayerTicket",     (double)prices["singleplayerTicket"] }
            };
            return result;
        }

        public Notification[] RetrieveNotifications()
        {
            // Null while nothing is stored (as PrintNotifications expects); otherwise the stored
            // text must be a JSON array.
            if (PlayerPrefs.GetString("Notifications") == "")
                return null;
            JArray notifications = JArray.Parse(PlayerPrefs.GetString("Notifications"));

            return GameUtils.GetNotificationsFromJson(notifications);
        }


        /// <summary>
        /// Retrieves saved ability info
        /// </summary>
        /// <returns>Ability array</returns>
        public Ability[] RetrieveAbilities()
        {
            JArray abilities = JArray.Parse(PlayerPrefs.GetString("Abilities"));

            return GameUtils.GetAbilitiesFromJson(abilities);
        }

        /// <summary>
        /// Retrieves saved ranking info
        /// </summary>
        /// <returns>UserShort array</returns>
        public UserShort[] RetrieveRanking()
        {
            // Unlike in RetrieveClans, ranking entries may carry a null character, so the array is
            // sized for every entry and trimmed at the end.
            JArray users = JArray.Parse(PlayerPrefs.GetString("Ranking"));

            UserShort[] userArray = new UserShort[users.Count];

            int i = 0;

            // Entries whose "character" is null (users with no hero yet) are skipped without
            // moving the index, and the result is cut to the filled slots, so it holds only the
            // users with a hero, in the stored order.
            foreach (JContainer user in users)
            {
                // Relies on the "character" key being present in each entry; only its value may be
                // null.
                if (GameUtils.IsNull((JObject)user, "character"))
                    continue;

                userArray[i] = new UserShort(
                    (string)user["id"],
                    (string)user["username"],
                    new CharacterShort(
                        (string)user["character"]["id"],
                        (string)user["character"]["name"],
                        (string)user["character"]["classId"],
                        GameUtils.GetItemsFromJson((JArray)user["character"]["items"]),
                        new Exp(
                            (int)user["character"]["exp"]["current"],
                            (int)user["character"]["exp"]["left"],
                            (int)user["character"]["exp"]["level"],
                            (int)user["character"]["exp"]["base"]
                        ),
                        (int)user["character"]["energy"],
                        (int)user["character"]["life"],
                        (int)user["character"]["skin"]
                    ),
                    new Elo(
                        (int)user["elo"]["current"],
                        (string)user["elo"]["rank"],
                        (int)user["elo"]["base"],
                        (int)user["elo"]["left"]
                    )
                );

                i++;
            }

            // With five stored users where the second and fourth have a null character, i ends at
            // 3, and Take(3) returns the three kept users while the two trailing null slots are
            // dropped.
            return userArray.Take(i).ToArray();
        }


        /// <summary>
        /// Retrieves saved clans info
        /// </summary>
        /// <returns>Clans array</returns>
        public Clan[] RetrieveClans()
        {
            // Each clan nests a creator, members and requests, each mapped to UserShort the same
            // way ranking entries are, but without a null-character check, so every creator,
            // member and request must carry a full character object.
            JArray clans = JArray.Parse(PlayerPrefs.GetString("Clans"));

            Clan[] clanArray = new Clan[clans.Count];

            // j counts clans; i and r below count members and requests, and both restart at zero
            // for every clan.
            int j = 0;

            foreach (JContainer clan in clans)
            {
                JArray members = (JArray)clan["members"];
                // Sized from the member count, so each member fills one slot; an empty members
                // array gives an empty UserShort array, not null.
                UserShort[] memberArray = new UserShort[members.Count];
                int i = 0;

                foreach (JObject member in (JArray)clan["members"])
                {
                    memberArray[i] = new UserShort(
                        (string)member["id"],
                        (string)member["username"],
                        new CharacterShort(
                            (string)member["character"]["id"],
                            (string)member["character"]["name"],
                            (string)member["character"]["classId"],
                            GameUtils.GetItemsFromJson((JArray)member["character"]["items"]),
                            new Exp(
                                (int)member["character"]["exp"]["current"],
                                (int)member["character"]["exp"]["left"],
                                (int)member["character"]["exp"]["level"],
                                (int)member["character"]["exp"]["base"]
                            ),
                            (int)member["character"]["energy"],
                            (int)member["character"]["life"],
                            (int)member["character"]["skin"]
                        ),
                        new Elo(
                            (int)member["elo"]["current"],
                            (string)member["elo"]["rank"],
                            (int)member["elo"]["base"],
                            (int)member["elo"]["left"]
                        )
                    );

                    i++;
                }

                // Join requests are mapped in the same UserShort shape as members and kept in
                // their own array, in stored order.
                JArray requests = (JArray)clan["requests"];
                UserShort[] requestArray = new UserShort[requests.Count];
                int r = 0;

                foreach (JObject request in (JArray)clan["requests"])
                {
                    requestArray[r] = new UserShort(
                        (string)request["id"],
                        (string)request["username"],
                        new CharacterShort(
                            (string)request["character"]["id"],
                            (string)request["character"]["name"],
                            (string)request["character"]["classId"],
                            GameUtils.GetItemsFromJson((JArray)request["character"]["items"]),
                            new Exp(
                                (int)request["character"]["exp"]["current"],
                                (int)request["character"]["exp"]["left"],
                                (int)request["character"]["exp"]["level"],
                                (int)request["character"]["exp"]["base"]
                            ),
                            (int)request["character"]["energy"],
                            (int)request["character"]["life"],
                            (int)request["character"]["skin"]
                        ),
                        new Elo(
                            (int)request["elo"]["current"],
                            (string)request["elo"]["rank"],
                            (int)request["elo"]["base"],
                            (int)request["elo"]["left"]
                        )
                    );

                    r++;
                }


                // The clan's elo is read as a single integer, unlike the object with current,
                // rank, base and left that users and members carry.
                clanArray[j] = new Clan(
                    (string)clan["id"],
                    new UserShort(
                        (string)clan["creator"]["id"],
                        (string)clan["creator"]["username"],
                        new CharacterShort(
                            (string)clan["creator"]["character"]["id"],
                            (string)clan["creator"]["character"]["name"],
                            (string)clan["creator"]["character"]["classId"],
                            GameUtils.GetItemsFromJson((JArray)clan["creator"]["character"]["items"]),
                            new Exp(
                                (int)clan["creator"]["character"]["exp"]["current"],
                                (int)clan["creator"]["character"]["exp"]["left"],
                                (int)clan["creator"]["character"]["exp"]["level"],
                                (int)clan["creator"]["character"]["exp"]["base"]
                            ),
                            (int)clan["creator"]["character"]["energy"],
                            (int)clan["creator"]["character"]["life"],
                            (int)clan["creator"]["character"]["skin"]
                        ),
                        new Elo(
                            (int)clan["creator"]["elo"]["current"],
                            (string)clan["creator"]["elo"]["rank"],
                            (int)clan["creator"]["elo"]["base"],
                            (int)clan["creator"]["elo"]["left"]
                        )
                    ),
                    (string)clan["name"],
                    (string)clan["description"],
                    (string)clan["emblem"],
                    memberArray,
                    requestArray,
                    (int)clan["elo"]
                );


                j++;
            }

            return clanArray;
        }


        /// <summary>
        /// Retrieves saved orders info
        /// </summary>
        /// <returns>Orders array</returns>
        public Order[] RetrieveOrders()
        {
            // Same rule as the other retrieves: the key must hold a JSON array saved by
            // SaveOrders.
            JArray orders = JArray.Parse(PlayerPrefs.GetString("Orders"));

            Order[] orderArray = new Order[orders.Count];

            int i = 0;

            foreach (JContainer order in orders)
            {
                // Five fields map to the constructor by position; sellPrice is cast to double and
                // the rest are read as strings, so a missing string field becomes null.
                orderArray[i] = new Order(
                    (string)order["id"],
                    (string)order["userId"],
                    (string)order["objectId"],
                    (string)order["type"],
                    (double)order["sellPrice"]
                );

                i++;
            }

            return orderArray;
        }

        /// <summary>
        /// Returns true only when the key is present with an explicit JSON null; if the key is
        /// absent, the indexer yields null and reading Type throws.
        /// </summary>
        public static bool IsNull(JObject json, string key)
        {
            return json[key].Type == JTokenType.Null;
        }
    }
}
