/*
 * Parses each MSN conversation message and dispatches it by its first character: trigger prefix,
 * telnet command prefix, or a help reply, all answered in the conversation that raised the event.
 */
using System;

using DotMSN;

namespace WelteVio.im.msn {
	/// <summary>
	/// Summary description for MessageHandler.
	/// </summary>
	public class MessageHandler {
		public void MessageReceived(Conversation sender, MessageEventArgs e) {
			// HTML tags are stripped, and a message left empty is ignored.
			string msg = System.Text.RegularExpressions.Regex.Replace(e.Message.Text.Trim(), @"<[^>]+>", "").Trim();
			if(msg.Length == 0)
				return;
			string cmd = msg[0].ToString();
			// The sender's mail address is the identity passed to triggers and the log.
			string from = e.Sender.Mail.Trim();

			Logger.Log(Msn.Prefix, "[" + from + "] " + msg);
			string trigger, data;
			if(msg.IndexOf(" ") == -1) {
				// Same split as the AIM handler: "!pre foo bar" gives trigger "pre" and data "foo
				// bar", and with no space, data is null.
				trigger = msg.Substring(1, msg.Length-1);
				data = null;
			} else {
				trigger = msg.Substring(1, msg.IndexOf(" ") - 1);
				data = msg.Substring(msg.IndexOf(" ")+1);
			}

			if(cmd == this.preCmd) {
				if(!WelteVio.main.triggerManager.call(trigger, from, data, WelteVio.managers.triggers.TriggerTypes.Msn)) {
						sender.SendMessage("I didn't quite understand that command...perhaps you need " + this.preCmd + "help");
				}
			} else if(cmd == WelteVio.telnet.Server.preCmd) {
				// Only a sender whose lowercased address, up to the '@', equals one fixed name may
				// run bot commands.
				if(from.ToLower().Split('@')[0] != "solbenor")
					return;
				// The conversation is passed as the reply channel, together with the sender's
				// display name.
				WelteVio.main.botCmds.processCommand(trigger, (msg.IndexOf(" ") != -1 ? msg.Substring(msg.IndexOf(" ")+1).Split(' ') : new string[0]), sender, e.Sender.Name.Trim());
				Logger.Log(Msn.Prefix, "processing bot cmd: " + trigger + " " + (msg.IndexOf(" ")==-1?"":msg.Substring(msg.IndexOf(" ")+1)));
			} else {
				// not a pre command and not a telnet command. what to do?
				sender.SendMessage("Hi, I'm " + sender.Messenger.Owner.Name + ". For information on how to use me, type " + this.preCmd + "help");
			}
		}

		/// <summary>
		/// These initializers run at construction, even though they appear after the methods.
		/// </summary>
		private string preCmd = main.config.msnPreCmd;
		private WelteVio.db.mysql.Database checksDb = new WelteVio.db.mysql.Database();
		private WelteVio.db.mysql.Database preDb = new WelteVio.db.mysql.Database();

		public MessageHandler() {
		}
	}
}
