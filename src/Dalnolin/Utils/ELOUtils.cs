/*
 * Maps an Elo rating to rank names through a threshold table written from the highest minimum to
 * the lowest. All three lookups walk the keys in that written order and stop at the first
 * threshold the rating reaches.
 */
using System.Collections.Generic;

namespace Dalnolin.Utils {
    public class ELOUtils {
        private static Dictionary<int, string> levels = new Dictionary<int, string>() {
            { 2800, "???" },
            { 2700, "???" },
            { 2600, "???" },
            { 2500, "???" },
            { 2400, "???" },
            { 2300, "Master" },
            { 2200, "Captain" },
            { 2100, "Warrior" },
            { 2000, "Guard" },
            { 1800, "Soldier" },
            { 1600, "Explorer" },
            { 1400, "Adventurer" },
            { 1000, "Aspirant" },
            { 0, "Amateur" },
        };

        public static string GetRank(int current_elo) {
            foreach (int min_elo in levels.Keys) {
                string rank = levels[min_elo];
                if (current_elo >= min_elo) {
                    return rank;
                }
            }
            // Reached only for negative ratings.
            return "Amateur";
        }

        /// <summary>
        /// Returns the rank of the threshold just above the one reached. For example, 1500 reaches
        /// 1400 and returns Explorer. At 2800 or more nothing lies above, so the result is null.
        /// </summary>
        public static string GetNextRank(int current_elo) {
            string next_rank = null;
            foreach (int min_elo in levels.Keys) {
                string current_rank = levels[min_elo];
                if (current_elo >= min_elo) {
                    return next_rank;
                }
                next_rank = current_rank;
            }
            return "Aspirant";
        }

        /// <summary>
        /// Returns the rank one threshold below the one reached. For example, 1500 gives Aspirant.
        /// Ratings from 0 to 999, and negative ratings, give null.
        /// </summary>
        public static string GetPreviousRank(int current_elo) {
            bool next = false;
            foreach (int min_elo in levels.Keys) {
                string rank = levels[min_elo];
                if (next) {
                    return rank;
                }
                if (current_elo >= min_elo) {
                    next = true;
                }
            }
            return null;
        }
    }
}
