namespace WelteVio.triggers {
	public class RemCheck : Trigger {
		public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
			if (args == null || args.Length == 0) { // arg[0] should be the check to remove
				managers.messages.Messages.SendMsg(nick, "Syntax: " + main.preCmd + "remcheck [string]", type);
				return;
			}

			if (db.ReleaseWatcher.remWatch(nick, args, type)) { // if the entry was removed from the database...
				managers.messages.Messages.SendMsg(nick, "I'm no longer watching out for new releases matching: " + args, type);
				return;
			}

			managers.messages.Messages.SendMsg(nick, "I wasn't watching for that...see your current checks with " + main.preCmd + "checks", type);
		}
	}
}
