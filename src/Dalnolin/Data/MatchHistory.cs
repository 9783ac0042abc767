/*
 * Record of a past match for one side: result, gold, arkers, experience, timestamp, life and
 * energy figures for the player and the enemy, and active and abandoned flags. initFromJSON turns
 * a JSON array into an array of these records.
 */
using Newtonsoft.Json.Linq;

namespace Dalnolin.Data
{
    public class MatchHistory
    {
        public readonly string id;
        public readonly string result;
        public readonly int gold;
        public readonly double arkers;
        public readonly int exp;
        public readonly long timestamp;
        public readonly int life;
        public readonly int energy;
        public readonly int totalEnergy;
        public readonly bool active;
        public readonly int enemyLife;
        public readonly int enemyEnergy;
        public readonly int totalEnemyEnergy;
        public readonly bool enemyActive;
        public readonly bool wasAbandoned;

        public MatchHistory(
            string id,
            string result,
            int gold,
            double arkers,
            int exp,
            long timestamp,
            int life,
            int energy,
            int totalEnergy,
            bool active,
            int enemyLife,
            int enemyEnergy,
            int totalEnemyEnergy,
            bool enemyActive,
            bool wasAbandoned)
        {
            this.id = id;
            this.result = result;
            this.gold = gold;
            this.arkers = arkers;
            this.exp = exp;
            this.timestamp = timestamp;
            this.life = life;
            this.energy = energy;
            this.totalEnergy = totalEnergy;
            this.active = active;
            this.enemyLife = enemyLife;
            this.enemyEnergy = enemyEnergy;
            this.totalEnemyEnergy = totalEnemyEnergy;
            this.enemyActive = enemyActive;
            this.wasAbandoned = wasAbandoned;
        }

        /// <summary>
        /// The result length is the JSON element count and entries keep the JSON order; an empty
        /// array gives an empty result.
        /// </summary>
        public static MatchHistory[] initFromJSON(string data)
        {

            JArray jData = JArray.Parse(data);
            MatchHistory[] matches = new MatchHistory[jData.Count];
            int currentMatchIndex = 0;

            // foreach casts each element to JObject, so a non-object element throws
            // InvalidCastException.
            foreach (JObject d in jData)
            {
                // The arkers field is read from the JSON key fragments; every other field uses its
                // own name as the key.
                matches[currentMatchIndex] = new MatchHistory(
              (string)d["id"],
              (string)d["result"],
              (int)d["gold"],
              (double)d["fragments"],
              (int)d["exp"],
              (long)d["timestamp"],
              (int)d["life"],
              (int)d["energy"],
              (int)d["totalEnergy"],
              (bool)d["active"],
              (int)d["enemyLife"],
              (int)d["enemyEnergy"],
              (int)d["totalEnemyEnergy"],
              (bool)d["enemyActive"],
              (bool)d["wasAbandoned"]);
                currentMatchIndex++;
            }

            return matches;
        }
    }
}
