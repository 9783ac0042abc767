/*
 * Notification record whose title is built once in the constructor. The title comes from a
 * localized template chosen by type, with %0, %1 and so on replaced by the parameters.
 */
using System;
using System.Text.RegularExpressions;

namespace Dalnolin.Data
{
    public class Notification
    {

        /// <summary>
        /// Assigned when setTitle runs, and the constructor is its only caller.
        /// </summary>
        private Mgl.I18n i18n;

        public readonly string id;
        public readonly string userId;
        public readonly string type;
        public readonly string[] parameters;
        public readonly string created;
        public readonly bool read;
        public readonly string title;

        public Notification(
          string id,
          string userId,
          string type,
          string[] parameters,
          string created,
          bool read)
        {
            this.id = id;
            this.userId = userId;
            this.type = type;
            this.parameters = parameters;
            this.created = created;
            this.read = read;
            this.title = setTitle(type, parameters);
        }

        private string setTitle(string type, string[] parameters)
        {
            i18n = Mgl.I18n.Instance;
            string title = i18n.__(type);

            // For MSG_OBJ_SOLD, parameters[1] is divided by 10^8 and parameters[0] is localized
            // before substitution, so at least two parameters are needed. This writes into the
            // caller's array, which the parameters field also holds; for example,
            // {"x","250000000"} becomes {translation of x,"2.5"}.
            if (type == "MSG_OBJ_SOLD")
            {
                parameters[1] = "" + double.Parse(parameters[1]) / Math.Pow(10, 8);
                parameters[0] = i18n.__(parameters[0]);
            }
            int conta = 0;
            foreach (string v in parameters)
            {
                // The parameter at index i replaces every %i in the title.
                title = Regex.Replace(title, "%" + conta, parameters[conta]);
                conta++;
            }
            return title;
        }

    }
}
