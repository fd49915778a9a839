/*
 * Handles each incoming AIM message by stripping HTML tags and using the first character to choose
 * among three paths: the configured trigger prefix, the telnet server's command prefix, or a help
 * reply for anything else.
 */
using System;

using Fluent.Toc;

namespace WelteVio.im.aim {
	/// <summary>
	/// Summary description for MessageHandler.
	/// </summary>
	public class MessageHandler {
		private TocClient _tc;
		private string preCmd = main.config.aimPreCmd;
		private WelteVio.db.mysql.Database checksDb = new WelteVio.db.mysql.Database();
		private WelteVio.db.mysql.Database preDb = new WelteVio.db.mysql.Database();

		public MessageHandler(TocClient tc) {
			this._tc = tc;
		}

		public void OnMessage(object sender, MessageEventArgs e) {
			if(e.AutoResponse)
				// "This IM was automated"
				return;
			
			// Tags are removed, so "<b>!help</b>" becomes "!help"; a message left empty is
			// ignored.
			string msg = System.Text.RegularExpressions.Regex.Replace(e.Message.Trim(), @"<[^>]+>", "").Trim();
			if(msg.Length == 0)
				return;
			string cmd = msg[0].ToString();
			string from = e.From.Trim();

			Logger.Log(Aim.Prefix, "[" + e.From + "] " + msg);
			string trigger, data;
			// The trigger is the text after the first character up to the first space, and data is
			// the rest, so "!pre foo bar" gives trigger "pre" and data "foo bar".
			if(msg.IndexOf(" ") == -1) {
				trigger = msg.Substring(1, msg.Length-1);
				data = null;
			} else {
				trigger = msg.Substring(1, msg.IndexOf(" ") - 1);
				data = msg.Substring(msg.IndexOf(" ")+1);
			}

			if(cmd == this.preCmd) {
				// A false result from the trigger manager means no trigger handled the name, and
				// the sender gets the help hint.
				if(!WelteVio.main.triggerManager.call(trigger, from, data, WelteVio.managers.triggers.TriggerTypes.Aim)) {
						_tc.Send(from, "I didn't quite understand that command...perhaps you need " + this.preCmd + "help");
				}
			} else if(cmd == WelteVio.telnet.Server.preCmd) {
				// Bot commands are accepted only from one fixed screen name; other senders are
				// ignored without a reply.
				if(e.From != "BrilaTia")
					return;
				// Arguments are split on single spaces, so repeated spaces produce empty entries.
				WelteVio.main.botCmds.processCommand(trigger, (msg.IndexOf(" ") != -1 ? msg.Substring(msg.IndexOf(" ")+1).Split(' ') : new string[0]), this._tc, from);
				Logger.Log(Aim.Prefix, "processing bot cmd: " + trigger + " " + (msg.IndexOf(" ")==-1?"":msg.Substring(msg.IndexOf(" ")+1)));
			} else {
				// not a pre command and not a telnet command. what to do?
				_tc.Send(e.From.Trim(), "Hi, I'm " + this._tc.ScreenName + ". For information on how to use me, type " + this.preCmd + "help");
			}
		}
	}
}
