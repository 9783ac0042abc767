/*
 * Turns JSON text into Dalnolin.Data objects for games, matches, arks, ark content and
 * notifications. Parse reads a whole game and hands each player to GetPlayerFromJson, which uses
 * GetAbilitiesFromJson and GetItemsFromJson. The match reader reuses GetItemsFromJson, and
 * GetArkContentFromJson combines the ability and item readers. Json.NET explicit casts make a
 * missing numeric or boolean field throw, while a missing string field becomes null. IsNull marks
 * the few fields that may hold JSON null.
 */
using System;
using Dalnolin.Data;
using Newtonsoft.Json.Linq;

namespace Dalnolin.Utils
{
    public class GameUtils
    {
        public static Data.Game Parse(string data)
        {
            // JObject.Parse throws on malformed text or when the top level is not an object.
            JObject source = JObject.Parse(data);

            // Fields that may be null are checked with IsNull before they are cast. The result
            // object, with its winner and loser bounties in exp, gold and arkers order, is read
            // only when result is not JSON null.
            return new Data.Game(
                (string)source["id"],
                GetPlayerFromJson(source["playerOne"]),
                GetPlayerFromJson(source["playerTwo"]),
                IsNull(source, "playerIdTurn") ? null : (string)source["playerIdTurn"],
                IsNull(source, "lastAbility") ? null : (string)source["lastAbility"],
                (long)source["lastTurnTimestamp"],
                (int)source["remainingTime"],
                IsNull(source, "result") ? null : new GameResult(
                    (string)source["result"]["winnerId"],
                    new Bounty(
                        (int)source["result"]["winnerBounty"]["exp"],
                        (int)source["result"]["winnerBounty"]["gold"],
                        (int)source["result"]["winnerBounty"]["arkers"]
                    ),
                    new Bounty(
                        (int)source["result"]["loserBounty"]["exp"],
                        (int)source["result"]["loserBounty"]["gold"],
                        (int)source["result"]["loserBounty"]["arkers"]
                    )
                )
            );
        }

		/// <summary>
		/// Reports whether the key holds an explicit JSON null. An absent key makes json[key] null,
		/// so the Type access throws a NullReferenceException instead of returning true.
		/// </summary>
		public static bool IsNull(JObject json, string key)
		{
			return json[key].Type == JTokenType.Null;
		}

        public static Player GetPlayerFromJson(JToken player)
        {
            // usedAbilities must be an array, and each element goes through the explicit string
            // cast as the loop enumerates it.
            JArray usedAbilities = (JArray)player["usedAbilities"];
            // The array is sized from the token count, and i is the write index.
            string[] abilities_used = new string[usedAbilities.Count];
            int i = 0;
            foreach (string ability_id in usedAbilities)
            {
                abilities_used[i] = ability_id;
                ++i;
            }

            // Only userId is checked for JSON null. Every other field must be present, including
            // the nested characterExp, life, energy and class objects.
            return new Player(
                player["userId"].Type == JTokenType.Null ? null : (string)player["userId"],
                (string)player["username"],
                (string)player["characterId"],
                (string)player["characterName"],
                (int)player["characterSkin"],
                new Exp(
                    (int)player["characterExp"]["current"],
                    (int)player["characterExp"]["left"],
                    (int)player["characterExp"]["level"],
                    (int)player["characterExp"]["base"]
                ),
                GetAbilitiesFromJson((JArray)player["abilities"]),
                GetItemsFromJson((JArray)player["items"]),
                abilities_used,
                new Life(
                    (int)player["life"]["current"],
                    (int)player["life"]["initial"]
                ),
                new Energy(
                    (int)player["energy"]["current"],
                    (int)player["energy"]["initial"],
                    (int)player["energy"]["last"]
                ),
                new Class(
                    (string)player["class"]["id"],
                    (string)player["class"]["name"],
                    (int)player["class"]["life"],
                    (int)player["class"]["energy"]
                ),
                (bool)player["active"],
                (bool)player["critic"]
            );
        }

        /// <summary>
        /// Parses a top-level JSON array of matches. Each match has an id, an amount and a user
        /// object that carries character and Elo details, and the array length fixes the result
        /// size.
        /// </summary>
        public static Match[] GetMatchesFromJson(string json)
        {
            JArray source = JArray.Parse(json);
            Match[] result = new Match[source.Count];
            int i = 0;
            // The foreach cast to JObject throws an InvalidCastException for any entry that is not
            // an object.
            foreach (JObject elem in source)
            {
                JObject user = (JObject)elem["user"];

                // Nothing here is null-checked, so every match needs its full user, character, exp
                // and elo objects.
                result[i] = new Match(
                    (string)elem["id"],
                    (int)elem["amount"],
                    new UserShort(
                        (string)user["id"],
                        (string)user["username"],
                        new CharacterShort(
                            (string)user["character"]["id"],
                            (string)user["character"]["name"],
                            (string)user["character"]["classId"],
                            GetItemsFromJson((JArray) user["character"]["items"]),
                            new Exp(
                                (int) user["character"]["exp"]["current"],
                                (int) user["character"]["exp"]["left"],
                                (int) user["character"]["exp"]["level"],
                                (int) user["character"]["exp"]["base"]
                            ),
                            (int) user["character"]["energy"],
                            (int) user["character"]["life"],
                            (int) user["character"]["skin"]
                        ),
                        new Elo(
                            (int) user["elo"]["current"],
                            (string) user["elo"]["rank"],
                            (int) user["elo"]["base"],
                            (int) user["elo"]["left"]
                        )
                    )
                );

                ++i;
            }
            return result;
        }

        /// <summary>
        /// Converts ability objects in array order. buyPrice and sellPrice may be JSON null and
        /// become null, but each abilityEffect field is required.
        /// </summary>
        public static Ability[] GetAbilitiesFromJson(JArray json)
        {
            Ability[] result = new Ability[json.Count];
            int i = 0;

            foreach (JObject source in json)
            {
                result[i] = new Ability(
                    (string)source["id"],
                    (string)source["name"],
                    (string)source["type"],
                    (int)source["cost"],
                    (int)source["skill"],
                    (int)source["damage"],
                    (string)source["characterClassId"],
                    (int)source["requiredLevel"],
					(int)source["rarity"],
                    IsNull(source, "buyPrice") ? null : (int?)source["buyPrice"],
                    IsNull(source, "sellPrice") ? null : (int?)source["sellPrice"],
                    new AbilityEffect(
                        (int)source["abilityEffect"]["enemySkill"],
                        (int)source["abilityEffect"]["enemyDamage"],
                        (int)source["abilityEffect"]["criticalProbability"],
                        (int)source["abilityEffect"]["heal"],
                        (int)source["abilityEffect"]["damage"],
                        (int)source["abilityEffect"]["skill"],
                        (bool)source["abilityEffect"]["cancelEffect"]
                    )
                );
                ++i;
            }

            return result;
        }

        /// <summary>
        /// Follows the same pattern as abilities, with life and energy as the stats. Only the two
        /// prices may be null.
        /// </summary>
        public static Item[] GetItemsFromJson(JArray json)
        {
            Item[] result = new Item[json.Count];
            int i = 0;

            foreach (JObject source in json)
            {
                result[i] = new Item(
                    (string)source["id"],
                    (string)source["name"],
                    (string)source["type"],
                    (int)source["life"],
                    (int)source["energy"],
                    (string)source["characterClassId"],
                    (int)source["requiredLevel"],
					(int)source["rarity"],
                    IsNull(source, "buyPrice") ? null : (int?)source["buyPrice"],
                    IsNull(source, "sellPrice") ? null : (int?)source["sellPrice"]
                );
                ++i;
            }

            return result;
        }

        /// <summary>
        /// Reads arks whose content object is keyed by the strings "1" and "2". buyPrice is read as
        /// a double, and buyWith as a string.
        /// </summary>
        public static Ark[] GetArksFromJson(JArray json)
        {
            Ark[] result = new Ark[json.Count];
            int i = 0;

            foreach (JObject source in json)
            {
                result[i] = new Ark(
                    (string)source["id"],
                    (string)source["name"],
                    (string)source["type"],
                    new Content(
                        (int)source["content"]["1"],
                        (int)source["content"]["2"]
                    ),
                    (double)source["buyPrice"],
                    (string)source["buyWith"]
                );
                ++i;
            }

            return result;
        }

        /// <summary>
        /// Builds one ArkContent from an object's abilities and items arrays, using the two readers
        /// above.
        /// </summary>
        public static ArkContent GetArkContentFromJson(JObject json)
        {
            return new ArkContent(
                GetAbilitiesFromJson((JArray) json["abilities"]),
                GetItemsFromJson((JArray)json["items"])
            );
        }

        /// <summary>
        /// Reads notifications and copies each parameters array into strings the same way
        /// GetPlayerFromJson copies used abilities. created is kept as the raw string.
        /// </summary>
        public static Notification[] GetNotificationsFromJson(JArray json)
        {
            Notification[] result = new Notification[json.Count];
            int i = 0;

            foreach (JObject source in json)
            {
                JArray parameters = (JArray)source["parameters"];
                string[] parameter_values = new string[parameters.Count];
                // j restarts for each notification because each one gets its own parameter array.
                int j = 0;
                foreach (string parameter in parameters)
                {
                    parameter_values[j] = parameter;
                    ++j;
                }

                result[i] = new Notification(
                    (string)source["id"],
                    (string)source["userId"],
                    (string)source["type"],
                    parameter_values,
                    (string)source["created"],
                    (bool)source["read"]
                );
                ++i;
            }

            return result;
        }
    }
}
