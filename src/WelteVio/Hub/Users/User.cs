/*
 * Represents one hub account: its name, its password, a bitmask of Receives flags, and the moment
 * the object was built, which serves as its connection start. Each account is stored as one file
 * under Users.UserDir, named after the user, with "name:password" on the first line and the
 * receives number on the second. Save writes that format, and getPassFromFile and
 * getReceivesFromFile read it back. The file-path constructor checks through WelteVio.main.u that
 * the file exists and reads it only then; otherwise it leaves an unloaded user that has just a
 * name.
 */
using System;
using System.IO;

namespace WelteVio.Hub.Users {
	public class User {
		/// <summary>
		/// Sets only the name and start time, so the password stays null, receives stays 0 and
		/// Loaded stays false.
		/// </summary>
		public User(string user, bool blah) {
			username = user;
			connectedAt = DateTime.Now;
		}
		public User(string user, string pass, int recv) {
			// Trailing '\n' and '\r' characters are stripped from both values, so input ending in
			// "\r\n" is stored as the bare text.
			username = user.TrimEnd(new char[2] { '\n', '\r' });
			password = pass.TrimEnd(new char[2] { '\n', '\r' });
			receives = recv;
			connectedAt = DateTime.Now;
			loaded = true;
		}
		public User(string userFile) {
			// The account name is the text after the last '/', so "users/bob" gives "bob"; with no
			// '/' LastIndexOf returns -1 and the whole string is used.
			if(!WelteVio.main.u.userExists(userFile.Substring(userFile.LastIndexOf("/") + 1))) {
				username = userFile.Substring(userFile.LastIndexOf("/") + 1);
				return;
			}
			username = userFile.Substring(userFile.LastIndexOf("/") + 1);
			// The username must already be set here, because both file reads build their path from
			// it, and each read opens the file separately.
			password = getPassFromFile();
			receives = getReceivesFromFile();
			connectedAt = DateTime.Now;
			loaded = true;
		}

		private string username;
		private string password;
		private int receives;
		private bool loaded = false;
		private DateTime connectedAt = DateTime.Now;
		
		#region "properties"
		public string Name {
			get {
				return username;
			}
		}
		public string Password {
			get {
				return password;
			}
		}
		public bool Loaded {
			get {
				return loaded;
			}
		}
		#endregion

		public bool CanReceive(Receives r) {
			// Tests r's bits against the stored mask. For example, a mask of 5 (binary 101) and a
			// flag worth 4 give 4 > 0, which is true, while a flag worth 0 always gives false.
			if((receives & (int)r) > 0) return true;
			return false;
		} // CanReceive()
		
		#region "Get Receives"
		
		public string getReceives() {
			if(receives == 0) return "None";
			string ret = "";
			// Appends, each with a leading space, every Receives name whose bits overlap the mask,
			// so a non-empty result starts with a space. A mask of 0 returns "None" instead.
			foreach(int val in Enum.GetValues(typeof(Receives))) {
				if((receives & val) > 0) ret += " " + Enum.GetName(typeof(Receives), val);
			} // foreach
			
			return ret;
		}
		
		#endregion

		#region "getReceivesFromFile()"
		/**
		 * getReceivesFromFile()
		 * Parses a user file and pulls the receives assigned to the user
		 */		
		public int getReceivesFromFile() {		
			string usrFile = Users.UserDir + username;
			
			StreamReader sr = new StreamReader(new FileStream(usrFile, FileMode.Open, FileAccess.Read));
			// Skips the "name:password" line, because the receives number is on line two.
			// Convert.ToInt32 of a null line returns 0. The result also replaces the field.
			sr.ReadLine();
			receives = Convert.ToInt32(sr.ReadLine());
			sr.Close();
			sr = null;
			
			return receives;
		} // getReceivesFromFile()
		#endregion
		
		#region "getPassFromFile()"
		/**
		 * getPassFromFile()
		 * Parses a user file and pulls the password from it.
		 */		
		public string getPassFromFile() {		
			string usrFile = Users.UserDir + username;
			
			StreamReader sr = new StreamReader(new FileStream(usrFile, FileMode.Open, FileAccess.Read));
			string line = sr.ReadLine();
			sr.Close();
			sr = null;
		
			// Keeps everything after the first ':'. If the line has no ':', IndexOf returns -1 and
			// the whole line is kept.
			password = line.Substring(line.IndexOf(":") + 1).TrimEnd(new char[2] { '\n', '\r' });
			
			if(username != null && username.Length > 0 && password != null && password.Length > 0)
				loaded = true;
			
			return password;
		} // getPassFromFile()
		#endregion
		
		#region "setPass()"
		/**
		 * setPass()
		 * Sets password for the account, mostly for chpass
		 */		
		public void setPass(string pass) {
			// Changes only the in-memory value; callers such as chpass follow this with Save so
			// the change reaches disk.
			password = pass;
			if(username != null && username.Length > 0 && password != null && password.Length > 0)
				loaded = true;
		} // setPass()
		#endregion
		
		#region "setReceives()"
		/**
		 * setReceives()
		 * Sets receives for the account, mostly for chrecv
		 */		
		public void setReceives(int recv) {
			receives = recv;
		} // setReceives()
		#endregion
		
		#region "Save()"
		public void Save() {
			// FileMode.Create truncates an existing file, so these two lines replace the old
			// contents completely.
			StreamWriter sw = new StreamWriter(new FileStream(Users.UserDir + username, FileMode.Create, FileAccess.ReadWrite));
			sw.WriteLine(username + ":" + password);
			sw.WriteLine(receives);
			sw.Close();
			sw = null;
		} // Save()
		#endregion

		#region "timing"
		public string ConnectionTime() {
			return ConnectionTime("%dd %h:%i:%s");
		}
		public string ConnectionTime(string format) {
			string ret = format;
			// %d is the whole number of days and the other tokens are the leftover parts, each
			// padded to two digits. For example, 1 day 3 h 5 min 9 s gives "1d 03:05:09" with the
			// default format.
			ret = ret.Replace("%d", String.Format("{0:0}", DateTime.Now.Subtract(connectedAt).Days));
			ret = ret.Replace("%h", String.Format("{0:00}", DateTime.Now.Subtract(connectedAt).Hours));
			ret = ret.Replace("%i", String.Format("{0:00}", DateTime.Now.Subtract(connectedAt).Minutes));
			ret = ret.Replace("%s", String.Format("{0:00}", DateTime.Now.Subtract(connectedAt).Seconds));
			return ret;
		} // ConnectionTime
		public TimeSpan dtConnectionTime {
			get {
				return DateTime.Now - connectedAt;
			} // get
		} // dtConnectionTime
		public string ConnectedSince() {
			return ConnectedSince("%m.%d.%y %h:%i:%s");
		}
		public string ConnectedSince(string format) {
			string ret = format;
			// {0:00} pads the month, the day and the time parts to two digits; the year still
			// prints every digit, because the pattern only sets a minimum width.
			ret = ret.Replace("%m", String.Format("{0:00}", connectedAt.Month));
			ret = ret.Replace("%d", String.Format("{0:00}", connectedAt.Day));
			ret = ret.Replace("%y", String.Format("{0:00}", connectedAt.Year));
			ret = ret.Replace("%h", String.Format("{0:00}", connectedAt.Hour));
			ret = ret.Replace("%i", String.Format("{0:00}", connectedAt.Minute));
			ret = ret.Replace("%s", String.Format("{0:00}", connectedAt.Second));
			return ret;
		} // ConnectedSince()
		public DateTime dtConnectedSince {
			get {
				return connectedAt;
			} // get
		} // dtConnectedSince
		#endregion

	} // class
} // namespace
