/*
 * Handles a user's IRC message. Text without the command prefix is only checked for a release
 * announcement, which is passed to the release watcher. Prefixed text becomes a trigger call, and
 * null is returned in every case.
 */
using System;

namespace WelteVio.irc.ProcessMessages
{
	public class UserMessage
	{
		public static string receiveMessage(string nick, string user, string host, string command, string target, string trigger)
		{
			if(!trigger.StartsWith(main.preCmd)) {
				System.Text.RegularExpressions.Regex regx = new System.Text.RegularExpressions.Regex(@"\[ PRE » (?<section>\S+) « \S+ \] (?<release>\S+)");
				string prePossible = MircCodes.StripTextCodes(trigger);
				if(regx.IsMatch(prePossible)){
					WelteVio.db.ReleaseWatcher.searchFor(regx.Match(prePossible).Groups["release"].ToString());
					return null;
				}
				return null;
			}
			// Skips one character after where the prefix starts, so "!help x" becomes "help x"
			// with prefix "!".
			trigger = trigger.Substring(trigger.IndexOf(main.preCmd)+1);
			
			WelteVio.managers.triggers.TriggerTypes ttype;
			string msgtarget = null;
			// Channel targets start with "#" and are public, with replies going to the channel.
			// Anything else is private, and the reply target stays null.
			if(target.StartsWith("#")) {
				ttype = WelteVio.managers.triggers.TriggerTypes.ircPublic;
				msgtarget = target;
			} else {
				ttype = WelteVio.managers.triggers.TriggerTypes.ircPrivate;
			}
			
			string data = null;
			// "help x y" gives trigger "help" and data "x y"; with no space, data stays null.
			if(trigger.IndexOf(" ") != -1) {
				data = trigger.Substring(trigger.IndexOf(" ")+1);
				trigger = trigger.Substring(0, trigger.IndexOf(" "));
			}
			
			main.triggerManager.call(trigger, nick, msgtarget, data, ttype);
	
			return null;
		}
	}
}
