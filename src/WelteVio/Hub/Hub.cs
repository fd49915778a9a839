/*
 * Listens on TCP port 1115 on all interfaces and runs each accepted socket on its own thread as a
 * Client whose Loop drives the session. An accepted socket is handed to its thread through the
 * single tmpClient field, so AcceptClients waits until the handler has taken it before accepting
 * another. The synchronized connected list is shared with the clients, and every sender iterates
 * over a ToArray snapshot. MsgAllExcept relays a line only to clients whose receive settings match
 * its command, and first records new addpre lines in a ten-entry history and a database table.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelteVio.Hub.Users;

namespace WelteVio.Hub {
	using System.Collections;
	/// <summary>
	/// Summary description for Hub.
	/// </summary>
	public class Hub {
		private Thread hubThread;
		private TcpListener Server = null;
		/// <summary>
		/// Handoff slot between the accept thread and the newest HandleClient thread; null means it
		/// is free for the next accept.
		/// </summary>
		private Socket tmpClient=null;
		private bool exit=false;
		private string Prefix = "[BOTHUB]";
		
		/// <summary>
		/// Holds the last ten distinct addpre lines, each cut to its first three words, so repeats
		/// are neither stored nor relayed.
		/// </summary>
		private Queue History = Queue.Synchronized(new Queue());
	
		public ArrayList connected = ArrayList.Synchronized(new ArrayList());

		public Hub() {
			Logger.Log(Prefix, "Starting server...");
			// Set the TcpListener on port 1115.
			IPAddress localAddr = IPAddress.Any;

			Server = new TcpListener(localAddr, 1115);

			// Start listening for client requests.
			Server.Start();
			Logger.Log(Prefix, "Started on " + Server.LocalEndpoint.ToString() + ".");

			// check for new Hube clients
			this.hubThread = new Thread(new ThreadStart(AcceptClients));
			this.hubThread.Name = "Hub main controller thread";
			this.hubThread.Start();
		}

		public void AcceptClients() {
			while(!this.exit) {
				// Pending keeps AcceptSocket from blocking. The null check stops a second accept
				// from overwriting a socket the handler thread has not yet picked up.
				if(Server.Pending() && this.tmpClient == null) {
					this.tmpClient = Server.AcceptSocket();
					Thread tmp = new Thread(new ThreadStart(HandleClient));
					tmp.Name = "Handle things";
					tmp.Start();
				}
				System.Threading.Thread.Sleep(250);
			}
		}

		/// <summary>
		/// Runs the client's Loop to completion, then announces the disconnect, removes the client
		/// from the list and closes it. Exceptions from construction or the loop are logged, and
		/// the cleanup still runs.
		/// </summary>
		private void HandleClient() {
			Client hc = null;
			
			try {
				hc = new Client(this.tmpClient);
				this.tmpClient = null;
				connected.Add(hc);
				Logger.Log(Prefix, "Client accepted from " + hc + ".");
				hc.Loop();
			} catch(Exception e) {
				Logger.Log(Prefix, "Exception: " + e.Message + "\n" + e.StackTrace);
			}

			try {
				// When the client never logged in, hc.user is null, and the resulting exception is
				// swallowed, so no announcement is made.
				WelteVio.irc.Messages.sendToChan(main.config.channel1, "{0} disconnected/timed out", hc.user.Name);
			} catch(Exception) {
			}

			connected.Remove(hc);

			try {
				hc.Close();
			} catch {
			}
			
			Logger.Log(Prefix, "Client quit.");
		}
		
		/// <summary>
		/// Matches user names case-insensitively and sends only to the first match; returns false
		/// when nobody matched.
		/// </summary>
		public bool MsgOnly(string user, string msg) {
			foreach(Client c in connected.ToArray()) {
				if(c != null && c.user != null && c.user.Name.ToLower() == user.ToLower()) {
					c.sendString(msg);
					return true;
				}
			}
			return false;
		}
		
		public void MsgAll(string msg) {
			MsgAllExcept(null, msg);
		}
		
		public void MsgAllExcept(Client except, string msg) {
			bool shouldMsg = false;
			if(msg == null)
				return;
			
			int cmdSpot;
			// The command name starts after the prefix when the prefix occurs anywhere in msg.
			// With prefix "!", "!addpre a b c" gives "addpre".
			if(msg.IndexOf(WelteVio.main.config.preCmd) >= 0) {
				cmdSpot = WelteVio.main.config.preCmd.Length;
			} else {
				cmdSpot = 0;
			}
			// The command runs up to the first space, or to the end of msg when there is no space.
			string cmd = msg.Substring(cmdSpot, msg.IndexOf(" ")==-1?msg.Length - cmdSpot:msg.IndexOf(" ") - cmdSpot);
			string fullMsg = msg; // addpre keeps three words; its completion fields come after them

			if(msg.StartsWith(WelteVio.main.config.preCmd)) {
				switch(cmd) {
					case "addpre": {
						int counter=0;
						string tmpmsg = "";
						// Keeps only the first three words, so "!addpre rel sect x 1" becomes
						// "!addpre rel sect".
						foreach(string s in msg.Split(' ')) {
							counter++;
							if(counter > 3)
								break;
							tmpmsg += s + " ";
						}
						msg = tmpmsg.Trim();
						// With fewer than three words, the method returns and nothing is relayed
						// to anyone.
						if(msg.Split(' ').Length < 3)
							// no release and section to store
							return;

						foreach(string s in this.History.ToArray()) {
							if(s == msg)
								// already in history
								return;
						}
						// limit the size to something real
						if(this.History.Count == 10)
							this.History.Dequeue();
						// add to history
						this.History.Enqueue(msg);
		
						WelteVio.db.mysql.Database db = new WelteVio.db.mysql.Database();
						// Stores the words between the first and last space, which is "rel" for
						// "!addpre rel sect", with the sending client's user name as adder. This
						// step reads except.user.
						db.runQuery("INSERT IGNORE INTO syvinia (added, adder, time) VALUES('" + EscapeSql(msg.Substring(msg.IndexOf(" ") + 1, msg.LastIndexOf(" ") - msg.IndexOf(" ") - 1)) + "', '" + EscapeSql(except.user.Name) + "', now())");
						break;
					}
				}
			}

			// Every client except the sender that has completed login is considered.
			foreach(Client c in connected.ToArray()) {
				if((except == null || c != except) && c.user != null) {
					shouldMsg = false;

				if(msg.StartsWith(WelteVio.main.config.preCmd)) {
						// Only the listed commands can set shouldMsg, so unprefixed text, or a
						// prefixed command not listed, is relayed to nobody.
						switch(cmd) {
							// The sixth and eighth words of the full line are checked, and a "1"
							// in either returns from the whole method. Because this depends only
							// on fullMsg, it fires at the first eligible client, before anything
							// is sent.
							case "addpre": {
								string res = "";
								int counter=0;
								if(c.user.CanReceive(Receives.Addpre))
									shouldMsg = true;
								foreach(string s in fullMsg.Split(' ')) {
									counter++;
									if(counter <= 3)
										res += s + " ";
									if(counter == 6 || counter == 8)
										if(s == "1")
											// completed, should abort
											return;
								}
								msg = res.Trim();

								// if theres no " " in msg then it's not complete...abort
								if(msg.Split(' ').Length != 3)
									return;
								break;
							}
							case "sitepre":
								if(c.user.CanReceive(Receives.Sitepre))
									shouldMsg = true;
								break;
							case "delpre":
								if(c.user.CanReceive(Receives.Delpre))
									shouldMsg = true;
								break;
							case "nuke":
							case "unnuke":
								if(c.user.CanReceive(Receives.Nuke))
									shouldMsg = true;
								break;
							case "gn": // hehe, funny!
								if(c.user.CanReceive(Receives.MP3))
									shouldMsg = true;
								break;
						}
					}

					if(shouldMsg) {
						try {
							// Sent as a chat line "c <botName> A <msg>". A failed send closes only
							// that client, and the loop continues with the rest.
							c.sendString("c " + main.config.botName + " A " + msg);
						} catch(Exception) {
							try {
								c.Close();
							} catch {
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Backslashes are doubled before quotes are escaped; in the other order, the backslash
		/// added for a quote would itself be doubled. Example: "a'b" becomes "a\'b", and null gives
		/// "".
		/// </summary>
		private static string EscapeSql(string value) {
			if(value == null)
				return "";
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		/// <summary>
		/// Setting exit ends AcceptClients' loop on its next pass. Each client is then closed, and
		/// the listener is stopped and released.
		/// </summary>
		public void Close() {
			this.exit = true;
			foreach(Client c in this.connected.ToArray()) {
				c.Close();
			}
			this.Server.Stop();
			this.Server = null;
		}
	}
}
