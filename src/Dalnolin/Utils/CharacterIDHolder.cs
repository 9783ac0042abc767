/*
 * Static slot that shares one character id across the program.
 */
namespace Dalnolin.Utils {
    public class CharacterIDHolder {
        public static string id;
    }
}
