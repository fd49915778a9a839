/*
 * Fills the public string fields from a settings file by reflection: for each line, the text
 * before the first '=' is matched against a field name, and the trimmed text after it becomes that
 * field's value.
 */
using System.IO;
using System.Reflection;

namespace WelteVio {
	/// <summary>
	/// The bot's settings, read from a name=value file (# starts a comment).
	/// </summary>
	public class Config {
		public string botName, channel1, preCmd;
		public string ircServer, ircPort, ircAltNick;
		public string mysqlHost, mysqlPort, mysqlUser, mysqlPassword, mysqlDb;
		public string accessConnectionString;
		public string telnetPort, telnetMaxConnections, telnetPreCmd;
		public string msnUser, msnPassword, msnPreCmd;
		public string aimUser, aimPassword, aimPreCmd;

		public Config(string file) {
			StreamReader sr = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read));
			string line;
			while((line = sr.ReadLine()) != null) {
				// This skips comment lines, lines without '=', and lines starting with '='. For
				// example, 'ircPort = 6667' sets ircPort to "6667", while names that match no
				// field are ignored.
				if(line.StartsWith("#") || line.IndexOf("=") <= 0)
					continue;
				FieldInfo field = GetType().GetField(line.Substring(0, line.IndexOf("=")).Trim());
				if(field != null)
					field.SetValue(this, line.Substring(line.IndexOf("=") + 1).Trim());
			}
			sr.Close();
		}
	}
}
