/*
 * Handles a request to drop the network connection named in args. Only MSN can actually be closed;
 * the IRC and AIM cases reply with fixed refusals.
 */
using System;

namespace WelteVio.triggers {
    public class Discon : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
			// Matching ignores case. A null args, as passed by the shorter call overloads, throws
			// and reaches the trigger manager's error reply.
			switch(args.ToLower()) {
				case "irc":
					managers.messages.Messages.SendMsg(nick, chan, "Sorry, as of now my IRC connection cannot be terminated.", type);
					break;
				case "aim":
					managers.messages.Messages.SendMsg(nick, chan, "I certainly wish I could. My AIM account has been suspended so it no longer works.", type);
					break;
				case "msn":
					if(main.msnConn.Connected) {
						managers.messages.Messages.SendMsg(nick, chan, "Closing connection to MSN.", type);
						main.msnConn.Reconnect = false;
						main.msnConn.Connected = false;
						main.msnConn.Connecting = false;
						main.msnConn.Close();
					} else {
						managers.messages.Messages.SendMsg(nick, chan, "I'm not currently connected to MSN.", type);
					}
					break;
				default:
					managers.messages.Messages.SendMsg(nick, chan, "Sorry, I don't know what you're wanting me to do.", type);
					break;
			}
        }
    }
}
