/*
 * Registers a watch for the sender on the given text through db.ReleaseWatcher.addWatch and
 * reports the outcome; a false result from addWatch is reported as an existing watch. Replies use
 * the SendMsg overload without a channel, so they go straight to the sender.
 */
namespace WelteVio.triggers {
    public class AddCheck : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
            if (args == null || args.Length == 0) { // arg[0] should be a release name to check
                managers.messages.Messages.SendMsg(nick, "Syntax: " + main.preCmd + "addcheck [string]", type);
                return;
            }

            if (db.ReleaseWatcher.addWatch(nick, args, type)) { // if new entry added to database successfully...
                managers.messages.Messages.SendMsg(nick, "I'm now watching out for new releases matching: " + args, type);
                return;
            }
            
            managers.messages.Messages.SendMsg(nick, "I'm already watching for that...see your current checks with " + main.preCmd + "checks", type);
        }
    }
}
