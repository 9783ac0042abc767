/*
 * Holds a fixed table of named pocket items, each with active and passive stat values, and returns
 * an item by exact, case-sensitive name.
 */
using System.Collections.Generic;
using Dalnolin.Data;

namespace Dalnolin.Utils {
	public class PocketItemUtils {
		private static Dictionary<string, PocketItem> items = new Dictionary<string, PocketItem>() {
			{ "Life stone", new PocketItem(
				new PocketItem.Active(10, 0, 5, 10),
				new PocketItem.Passive(2, 0, 0)
			) },
			{ "Strength stone", new PocketItem(
				new PocketItem.Active(0, 10, 5, 10),
				new PocketItem.Passive(0, 2, 0)
			) },
			{ "Moon fragment", new PocketItem(
				new PocketItem.Active(21, 0, 0, 25),
				new PocketItem.Passive(4, 0, 0)
			) },
			{ "Flake stone", new PocketItem(
				new PocketItem.Active(5, 5, 5, 10),
				new PocketItem.Passive(0, 0, 2)
			) },
			{ "Shade stone", new PocketItem(
				new PocketItem.Active(10, 0, 3, 10),
				new PocketItem.Passive(4, 0, 0)
			) }
		};

		public static PocketItem GetByName(string name) {
			// A null name throws ArgumentNullException from ContainsKey.
			if (items.ContainsKey(name)) {
				return items[name];
			}
			// An unknown name gets a new item with every stat at zero instead of null, so callers
			// can read its stats without a check.
			return new PocketItem(new PocketItem.Active(0, 0, 0, 0), new PocketItem.Passive(0, 0, 0));
		}
	}
}
