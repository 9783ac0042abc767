/*
 * Looks up a class name by id in the stored classes and translates it. A null id maps to the
 * "Common" translation, and an unknown id gives an empty name before translation.
 */
using Dalnolin.Data;
using Dalnolin.Utils;

public class ClassUtils {
    public static string GetClassName(string classId) {
        UserStorage storage = new UserStorage();
        Class[] classes = storage.RetrieveClasses();
        string result = string.Empty;

        foreach (Class elem in classes) {
            if (elem.id == classId) {
                result = elem.name;
                break;
            }
        }

        return result;
    }

    public static string GetLocalizedClassName(string classId) {
        if (classId == null) {
            return Mgl.I18n.Instance.__("Common");
        }
        return Mgl.I18n.Instance.__(GetClassName(classId));
    }
}
