/*
 * Deletes a release from megastore by its exact name, but only for one hard-coded nick; every
 * other sender gets no reply at all.
 */
using System;

namespace WelteVio.triggers {
    public class Delpre : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
			switch(nick) {
				case "DropAdmin":
					break;
				default:
					return;
			}
			
            // args must not be null here, since a null throws and is reported by the trigger
            // manager. Input containing a semicolon or a single quote is refused before it is
            // placed in the query.
            if(args.Length == 0) {
                managers.messages.Messages.SendMsg(nick, chan, "Syntax: delpre [release]", type);
                return;
            } else if(args.IndexOf(";") > -1 || args.IndexOf("'") > -1) {
                managers.messages.Messages.SendMsg(nick, chan, "Not cool dude...not cool.", type);
                return;
            }

            db.mysql.Database database = new db.mysql.Database();
            int result = database.runDeleteQuery("DELETE FROM megastore WHERE `release`='" + args + "'");
            // The count of deleted rows tells a missing release apart from a removed one.
            if(result == 0)
                managers.messages.Messages.SendMsg(nick, chan, "I didn't find that release in the database. So I guess it's already gone...ish.", type);
            else
                managers.messages.Messages.SendMsg(nick, chan, "Release deleted.", type);

            database.Disconnect();
        }
    }
}
