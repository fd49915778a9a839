/*
 * Answers a reconnect request by service name, case-insensitively, treating null as empty. Only
 * MSN is acted on, and only when it is not connected.
 */
namespace WelteVio.triggers {
	public class Recon : Trigger {
		public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
			switch((args == null ? "" : args).ToLower()) {
				case "irc":
					managers.messages.Messages.SendMsg(nick, chan, "Sorry, as of now my IRC connection cannot be reconnected.", type);
					break;
				case "aim":
					managers.messages.Messages.SendMsg(nick, chan, "I certainly wish I could. My AIM account has been suspended so it no longer works.", type);
					break;
				case "msn":
					if(main.msnConn.Connected) {
						managers.messages.Messages.SendMsg(nick, chan, "I'm already connected to MSN.", type);
					} else {
						managers.messages.Messages.SendMsg(nick, chan, "Reconnecting to MSN.", type);
						// Replacing the shared main.msnConn with a new Msn instance is the
						// reconnect, and later readers of main.msnConn see the new one.
						main.msnConn = new im.msn.Msn();
					}
					break;
				default:
					managers.messages.Messages.SendMsg(nick, chan, "Sorry, I don't know what you're wanting me to do.", type);
					break;
			}
		}
	}
}
