/*
 * Replies with whether IRC, MSN and AIM are connected, plus how many bots are on the hub, read
 * from main's shared objects.
 */
namespace WelteVio.triggers {
	public class Stats : Trigger {
		public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
			managers.messages.Messages.SendMsg(nick, chan, "My current status:\n" +
				"IRC: " + (main.ircConn.isOpen() ? "connected" : "not connected") + "\n" +
				"MSN: " + (main.msnConn.Connected ? "connected" : "not connected") + "\n" +
				"AIM: " + (main.aimConn.Connected ? "connected" : "not connected") + "\n" +
				"Bots on my hub: " + main.hub.connected.Count, type);
		}
	}
}
