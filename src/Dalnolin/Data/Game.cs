/*
 * Snapshot of a match: both players, whose turn it is, the last ability, the last turn timestamp,
 * the remaining time and a GameResult.
 */
using System;
namespace Dalnolin.Data
{
    public class Game : ICloneable
    {
        public readonly string id;
        public readonly Player playerOne;
        public readonly Player playerTwo;
        public readonly string playerIdTurn;
        public readonly string lastAbility;
        public readonly long lastTurnTimestamp;
        public readonly int remainingTime;
        public readonly GameResult result;

        public Game(string id, Player playerOne, Player playerTwo, string playerIdTurn, string lastAbility, long lastTurnTimestamp, int remainingTime, GameResult result)
        {
            this.id = id;
            this.playerOne = playerOne;
            this.playerTwo = playerTwo;
            this.playerIdTurn = playerIdTurn;
            this.lastAbility = lastAbility;
            this.lastTurnTimestamp = lastTurnTimestamp;
            this.remainingTime = remainingTime;
            this.result = result;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy that shares the same Player and GameResult objects.
        /// A change to a player's writable life or energy current through the copy therefore shows
        /// in the original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("[Game: id={0}, playerOne={1}, playerTwo={2}, playerIdTurn={3}, lastAbility={4}, lastTurnTimestamp={5}, remainingTime={6}, result={7}]", id, playerOne, playerTwo, playerIdTurn, lastAbility, lastTurnTimestamp, remainingTime, result);
        }

    }
}
