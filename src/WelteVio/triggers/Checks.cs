/*
 * Lists the sender's registered checks, one per line, read from the checks table by user and
 * sorted, or says that there are none.
 */
using System;
using System.Collections;

namespace WelteVio.triggers {
    public class Checks : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
            db.mysql.Database database = new db.mysql.Database();
            ArrayList results = database.runQuery("SELECT checkfor FROM checks WHERE user='" + Escape(nick) + "' ORDER BY checkfor");

            if (results.Count == 0) {
                managers.messages.Messages.SendMsg(nick, "You currently have no checks registered with me.", type);
                return;
            }

            string checkMessage = "";

            // Each result row is a list of columns, and column 0 holds the checkfor value.
            foreach (ArrayList r in results) {
                checkMessage += "\n" + r[0];
            }

            managers.messages.Messages.SendMsg(nick, "Your currently registered checks:\n" + checkMessage, type);
        }

        /// <summary>
        /// Doubles backslashes and single quotes so the value fits inside a quoted SQL literal; for
        /// example, ab'c\ becomes ab''c\\.
        /// </summary>
        private static string Escape(string value) {
            if (value == null) return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
