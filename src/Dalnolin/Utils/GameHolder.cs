/*
 * Static slot that holds the current game for shared access.
 */
using Dalnolin.Data;

namespace Dalnolin.Utils
{
	public class GameHolder
	{
		public static Data.Game game;
	}
}
