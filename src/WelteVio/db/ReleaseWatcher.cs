/*
 * Keeps per-user watch patterns in the MySQL checks table and notifies users when a release name
 * matches one. addWatch and remWatch check first through amWatching, so an existing watch is not
 * inserted twice and a missing one is not deleted. searchFor loads every watch, turns each pattern
 * into a regular expression, and sends a message over the network stored with that watch.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using WelteVio.managers.messages;
using WelteVio.managers.triggers;
using WelteVio.db.mysql;

namespace WelteVio.db {
	public class ReleaseWatcher
	{

		private static string escape(string val) {
			if(val == null) return null;
			// Doubles backslashes and single quotes so the values fit inside the quoted SQL
			// literals built below.
			return val.Replace("\\", "\\\\").Replace("'", "''");
		} // escape()

		public static bool addWatch(string user, string watchfor, TriggerTypes type) {
			Database db = new Database();
			
			if(!amWatching(db, user, watchfor)) {
				db.runInsertQuery("INSERT INTO checks (`user`, checkfor, network) VALUES('" + escape(user) + "', '" + escape(watchfor) + "','" + type + "')");
				return true;
			}
			return false;
		} // addWatch()

		public static bool remWatch(string user, string watchfor, TriggerTypes type) {
			Database db = new Database();

			if(amWatching(db, user, watchfor)) {
				db.runInsertQuery("DELETE FROM checks WHERE `user`='" + escape(user) + "' AND checkfor='" + escape(watchfor) + "' AND network='" + type + "'");
				return true;
			}
			return false;
		} // remWatch()

		public static bool amWatching(string user, string watchfor) {
			return amWatching(new Database(), user, watchfor);
		}

		/// <summary>
		/// Matches on user and pattern but not on network, so a watch on one network stops the same
		/// pattern being added on another.
		/// </summary>
		private static bool amWatching(Database db, string user, string watchfor) {
			ArrayList watches = db.runQuery("SELECT id FROM checks WHERE `user`='" + escape(user) + "' AND checkfor='" + escape(watchfor) + "'");

			if(watches.Count == 0) return false;
			else return true;
		} // amWatching()

		public static void searchFor(string rls) {
			Database db = new Database();
			ArrayList results = db.runQuery("SELECT `user`,checkfor,network FROM checks");

			// runQuery returns null when the reader fails to execute, and returns an empty list
			// when there are no rows.
			if(results == null) return;

			foreach(ArrayList item in results) {
				// The pattern is regex-escaped, then escaped spaces and '*' become ".+", and both
				// sides are lowercased. For example, "foo bar" becomes foo.+bar, which matches
				// "Foo.Bar.x" anywhere in the name because IsMatch is unanchored.
				if(Regex.IsMatch(rls.ToLower(), Regex.Escape(item[1].ToString()).Replace("\\ ",".+").Replace("\\*",".+").ToLower())) {
					TriggerTypes type = (TriggerTypes)Enum.Parse(typeof(TriggerTypes), item[2].ToString());
					Messages.SendMsg(item[0].ToString(), "NEW RELEASE you asked to know about: " + rls, type);
				} // if match
			} // foreach item

			return;
		} // searchFor()
	}
}
