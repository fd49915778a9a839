/*
 * Reports how many rows megastore holds, along with its oldest release, that release's section and
 * its age. The time column is read as Unix seconds, turned into a DateTime counted from the 1970
 * epoch, and subtracted from the current UTC time.
 */
using System;
using System.Collections;

namespace WelteVio.triggers {
    public class Dbstats : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
            db.mysql.Database database = new db.mysql.Database();
            ArrayList results1 = database.runQuery("SELECT COUNT(*) AS c FROM megastore");
            results1 = (ArrayList)results1[0];

            ArrayList results2 = database.runQuery("SELECT `release`, section, time FROM megastore ORDER BY time ASC LIMIT 1");
            // Each query returns a list of rows, and each row is a list of columns; an empty table
            // makes this index throw, which the trigger manager then reports as an error.
            results2 = (ArrayList)results2[0];

            DateTime now = DateTime.UtcNow;
            DateTime epoch = new DateTime(1970, 1, 1);
            DateTime tmp = epoch.AddSeconds(Convert.ToInt32(results2[2]));

            // The age is printed by its components, so 90061 seconds shows as 1d 1h 1m 1s.
            TimeSpan release_age = now - tmp;

            managers.messages.Messages.SendMsg(nick, chan, "There are " + results1[0] +
                " entries currently in my database the earliest of which is [" + results2[1] +
                "] " + results2[0] + " (" + release_age.Days + "d " + release_age.Hours + "h " +
                release_age.Minutes + "m " + release_age.Seconds + "s ago)", type);
        }
    }
}
