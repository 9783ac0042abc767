/*
 * Clan record with creator, name, description, emblem, member and request lists of UserShort, and
 * an int elo.
 */
using System;
namespace Dalnolin.Data
{
    public class Clan
    {
        public readonly string id;
        public readonly UserShort creator;
        public readonly string name;
        public readonly string description;
        public readonly string emblem;
        public readonly UserShort[] members;
        public readonly UserShort[] requests;
        public readonly int elo;

        public Clan(
            string id,
            UserShort creator,
            string name,
            string description,
            string emblem,
            UserShort[] members,
            UserShort[] requests,
            int elo)
        {
            this.id = id;
            this.creator = creator;
            this.name = name;
            this.description = description;
            this.emblem = emblem;
            this.members = members;
            this.requests = requests;
            this.elo = elo;
        }

        public override string ToString()
        {
            return string.Format("[Clan: id={0}, creator={1}, name={2}, description={3}, emblem={4}, members={5}, requests={6}, elo={7}]", id, creator, name, description, emblem, members, requests, elo);
        }


        /// <summary>
        /// Defers to object.Equals, so two Clan instances are equal only when they are the same
        /// reference, whatever their fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Matches Equals by using the default reference-based hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
