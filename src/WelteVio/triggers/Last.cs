/*
 * Sends the five newest megastore rows by time, one per line. Columns are picked by position from
 * SELECT *, so r[3] and r[0] depend on the table's column order, and an empty table yields only
 * the header.
 */
using System;
using System.Collections;

namespace WelteVio.triggers {
    public class Last : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
            db.mysql.Database database = new db.mysql.Database();
            ArrayList results = database.runQuery("SELECT * FROM megastore ORDER BY time DESC LIMIT 5");

            string checkMessage = "";

            foreach (ArrayList r in results) {
                checkMessage += "(" + r[3] + ") :: " + r[0] + "\n";
            }

            managers.messages.Messages.SendMsg(nick, "Last 5 releases:\n" + checkMessage.TrimEnd('\n'), type);
        }
    }
}
