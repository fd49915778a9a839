/*
 * Loads WelteVio.conf and builds the shared services into static fields that the triggers reach
 * through main. It then opens IRC and sends NICK, USER and JOIN. After that it polls for IRC data,
 * hands each line to the command processor and sends back any reply, until exit turns true.
 * Finally it closes the hub, telnet, MSN and AIM connections and saves users.
 */
using System;
using System.Threading;

namespace WelteVio {
	/// <summary>
	/// The start: sets every part going, then reads the IRC connection until told to die.
	/// </summary>
	public class main {
		public static Config config;
		public static string preCmd;
		public static bool exit = false;

		public static encryption.Encryption crypt;
		public static Hub.Users.Users u;
		public static Hub.Hub hub;
		public static irc.Client ircConn;
		public static im.msn.Msn msnConn;
		public static im.aim.Aim aimConn;
		public static managers.triggers.TriggerManager triggerManager;
		public static botCommands.botCommands botCmds;

		public static void Main(string[] args) {
			config = new Config("WelteVio.conf");
			preCmd = config.preCmd;

			crypt = new encryption.Encryption();
			u = new Hub.Users.Users();
			u.loadUsers();
			triggerManager = new managers.triggers.TriggerManager();
			botCmds = new botCommands.botCommands();
			hub = new Hub.Hub();
			telnet.Server telnetServer = new telnet.Server();
			msnConn = new im.msn.Msn();
			aimConn = new im.aim.Aim();

			ircConn = new irc.Client();
			try {
				ircConn.Open();
			} catch(connection.ConnectFailedException e) {
				Logger.Log("[IRC]", e.Message);
				Environment.Exit(1);
			}
			ircConn.sendString("NICK {0}", config.botName);
			ircConn.sendString("USER {0} 0 * :{0}", config.botName);
			ircConn.sendString("JOIN {0}", config.channel1);

			while(!exit) {
				try {
					string pending = ircConn.getPendingData();
					if(pending == null) {
						// Null means nothing is waiting, so a 100 ms sleep keeps the loop from
						// spinning.
						Thread.Sleep(100);
						continue;
					}
					// One read can hold several lines, so each is split on '\n' and has its
					// trailing '\r' stripped.
					foreach(string line in pending.Split('\n')) {
						string toSend = irc.Commands.processCmd(line.TrimEnd('\r'));
						if(toSend != null)
							ircConn.sendString("{0}", toSend);
					}
				} catch(Exception e) {
					Logger.Log("[IRC]", "Exception: " + e.Message);
				}
			}

			hub.Close();
			telnetServer.Close();
			msnConn.Close();
			aimConn.Disconnect();
			u.saveUsers();
			Logger.Log("Bye.");
			Environment.Exit(0);
		}
	}
}
