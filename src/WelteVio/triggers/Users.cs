/*
 * Answers with one line per hub bot that has finished logging in, giving its name, connect time,
 * connection length and receives, or says no bots are connected.
 */
namespace WelteVio.triggers {
	public class Users : Trigger {
		public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
			string usersMessage = "";

			foreach(Hub.Client c in main.hub.connected.ToArray()) {
				if(c.user == null) // still logging in
					continue;
				usersMessage += "\n" + c.user.Name + " :: connected since " + c.user.ConnectedSince() + " (" +
					c.user.ConnectionTime() + ") :: receives: " + c.user.getReceives().Trim();
			}

			// Also empty when every connected client is still logging in.
			if(usersMessage.Length == 0) {
				managers.messages.Messages.SendMsg(nick, chan, "There are no bots connected to my hub.", type);
				return;
			}

			managers.messages.Messages.SendMsg(nick, chan, "Bots connected to my hub:" + usersMessage, type);
		}
	}
}
