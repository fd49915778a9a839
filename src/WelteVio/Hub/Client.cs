/*
 * Serves one accepted hub connection. Loop polls the socket every 250 ms and walks a login state
 * machine: Connecting, then Username and Challenge for Eggdrop peers, or straight to Connected for
 * Custom peers. Once connected, it answers handshakes and pings and relays chat. A peer is classed
 * as Custom only when its first line starts with "+OK "; from then on every incoming line is
 * decrypted and every line sent through sendString is encrypted. Chat lines go to the hub's
 * MsgAllExcept, and a login under a name already in use closes the older connection.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using WelteVio.irc;
using WelteVio.Hub.Users;

namespace WelteVio.Hub {
	/// <summary>
	/// Summary description for HubClient.
	/// </summary>
	public class Client: connection.Connection {
		private string botNick = main.config.botName;

		public Users.User user = null;
		/// <summary>
		/// Compared with timesNoData, which grows by 250 on each loop pass and goes back to zero
		/// whenever data arrives; 600000 is a multiple of 250, so the equality check is reached
		/// after 2400 idle passes.
		/// </summary>
		private int timeout = 600000; // 10 * 60 * 1000 = 10 minutes
		private int pingInterval = 300000; // 1 * 60 * 1000 * 5 = 5 minutes.
		// checked every 1/4 second
		private bool exit = false;

		public BotStates state = BotStates.Disconnected;
		public BotTypes type = BotTypes.Eggdrop;

		/// <summary>
		/// sock and ConnectionStream are inherited from connection.Connection; the stream is opened
		/// for both reading and writing on the accepted socket.
		/// </summary>
		public Client(System.Net.Sockets.Socket sock) {
			this.sock = sock;
			this.ConnectionStream = new System.Net.Sockets.NetworkStream(sock, System.IO.FileAccess.Read | System.IO.FileAccess.Write);
		}

		public void sendString(string format, params object[] arg) {
			// String.Format is applied only when arguments are given, so a literal containing
			// braces, such as "a{b", is sent unchanged when arg is empty.
			string send = arg.Length == 0 ? format : String.Format(format, arg);
			if(this.type == BotTypes.Custom)
				send = main.crypt.Enc.EncryptString(send);
			// The newline is added after encryption, so the line terminator stays readable even
			// for Custom peers.
			send += "\n";
			try {
				System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
				byte[] data = enc.GetBytes(send);
				this.ConnectionStream.Write(data, 0, data.Length);
			} catch(Exception ex) {
				// Any write failure is rethrown as SendFailedException; the hub's MsgAllExcept
				// catches it and closes that client.
				throw new connection.SendFailedException("Could not send data to the network stream.\n\nStackTrace: " + ex.StackTrace);
			}
		}
		
		public void Loop() {
			string pending = null;
			string[] split;
			// Counts the milliseconds since data last arrived, in steps of 250.
			int timesNoData = 0;
			int tmpPingTimer = pingInterval;
			
			// With no user set yet, log lines label this connection "_newconn_" until login
			// creates one.
			this.user = null;

			this.state = BotStates.Connecting;
			this.sendString("\nPlease enter your nickname.\n");
			
			while(!this.exit) {
					
// TIMEOUT stuff
				if(tmpPingTimer <= 0) {
					this.sendString("pi");
					tmpPingTimer = this.pingInterval;
				}

				if(this.ConnectionStream.DataAvailable) {
					timesNoData = 0;

					pending = this.getPendingData();
					// Removes trailing CR and LF characters left over from the peer's line ending.
					pending = pending.TrimEnd(new char[]{'\r', '\n', '\r'});
					// Decryption applies to a peer already classed as non-Eggdrop, or to a
					// Connecting peer whose first line starts with "+OK ", which is where the
					// Custom type is set.
					if(this.type != BotTypes.Eggdrop || (this.state == BotStates.Connecting &&
						pending.StartsWith("+OK "))) {
						// only evidence of custom bots is encryption
						// in case the user starts out with a non-connecting state, they are custom
						if(this.state == BotStates.Connecting)
							this.type = BotTypes.Custom;
						pending = main.crypt.Dec.DecryptString(pending);
					}
					// An empty line, or a null result from decryption, ends the loop and with it
					// the connection.
					if(pending == null || pending.Length <= 0) {
						this.exit = true;
						continue;
					}
					
					pending = WelteVio.irc.MircCodes.StripTextCodes(pending);

					// a login line carries the password: log the name only
					Logger.Log("[BOTHUB]", "["+((this.user==null?"_newconn_":this.user.Name)) + "] " + (this.state == BotStates.Username ? "(password)" : this.state == BotStates.Connecting ? pending.Split(':')[0] : pending));
					switch(this.state) {
						case BotStates.Connecting:
						{
							string name;
							if(this.type == BotTypes.Custom) {
								if(pending.IndexOf(":") < 0) { // must at very least have :'s for host and pass
									this.sendString("I can tell you're not an eggdrop, but what the heck did you just send me?");
									Logger.Log("[BOTHUB] [invalid_login]", pending);
									WelteVio.irc.Messages.sendToChan(main.config.channel1, "{0} rejected: I have no idea what it tried to tell me", this.ToString());
									this.Close();
									this.exit = true;
									continue;
								}
								// The name is the text before the first colon and the password is
								// everything after it, so "bot1:pw" gives the name "bot1" and the
								// password "pw".
								name = pending.Substring(0, pending.IndexOf(":"));
							} else {
								name = pending;
							}
							// Pipes become hyphens, so "a|b" becomes "a-b". The userExists check
							// and the user file path below use the raw text before the colon
							// instead.
							name = name.Replace("|", "-");
							// With kick set to true, an older client logged in under this name is
							// closed, and this login carries on.
							if(this.AlreadyConnected(name, true)) {
								if(this.type == BotTypes.Custom)
									this.sendString("Already connected...ghost killed.");
								Logger.Log("[BOTHUB]", name + " already connected...killing ghost.");
							}
							// Eggdrop peers are asked for a password with "passreq", and the next
							// line they send is handled in the Username state.
							if(this.type == BotTypes.Eggdrop) {
								this.sendString("passreq");
								this.state = BotStates.Username;
								this.user = new WelteVio.Hub.Users.User(name, true);
							} else {
								// For a known user, the stored record is loaded and its password
								// compared. On a mismatch, the raw login line is written to the
								// "badpass" file, which FileMode.Create overwrites each time, and
								// the connection is closed. An unknown name gets a new user record
								// with the supplied password.
								if(main.u.userExists(pending.Substring(0, pending.IndexOf(":")))) {
									string tmppass = pending.Substring(pending.IndexOf(":")+1);
									this.user = new WelteVio.Hub.Users.User(Users.Users.UserDir + pending.Substring(0, pending.IndexOf(":")));
									if(this.user.Password != tmppass) {
										this.sendString("Wrong password. Disconnecting.");
										Logger.Log(name + " attempted login with incorrect password.");
										StreamWriter wr = new StreamWriter(new FileStream(Users.Users.UserDir + "badpass", FileMode.Create, FileAccess.Write));
										wr.Write(pending);
										wr.Close();
										this.Close();
										this.exit = true;
										continue;
									}
								} else {
									this.user = new WelteVio.Hub.Users.User(name, pending.Substring(pending.IndexOf(":")+1), 0);
								}
								main.u.addUser(this.user);
	
								this.sendString("Thank goodness. Screw eggdrops :P");
								this.state = BotStates.Connected;
							}
							WelteVio.irc.Messages.sendToChan(main.config.channel1, "{0} connected from {1}. Type: {2}", name, ToString(), this.type.ToString());
							break;
						}
						case BotStates.Username:
							// A known user whose stored password differs from the line sent is
							// rejected. Otherwise the sent line is stored as the password, which
							// also covers the first login of a new name.
							if(main.u.userExists(this.user.Name) && this.user.getPassFromFile() != pending) {
									WelteVio.irc.Messages.sendToChan(main.config.channel1, "{0} rejected: Bad Password", this.user.Name);
									this.sendString("badpass");
									this.Close();
									this.exit = true;
									continue;
							} else {
								this.user.setPass(pending);
							}

							// Loads the receive settings that the hub later checks through
							// CanReceive to decide which relayed commands this client gets.
							this.user.getReceivesFromFile();

							this.sendString("*hello!\nversion 1061601 9 eggdrop v1.6.16+SSL <" + main.config.botName + ">");
							this.state = BotStates.Challenge;
							main.u.addUser(this.user);
							break;
						// The line received in this state is not examined; it only triggers the
						// remaining handshake lines and completes the login.
						case BotStates.Challenge:
							this.sendString("tb " + this.botNick + "\ni " + this.botNick + " O E3\nel");
							this.state = BotStates.Connected;
							break;
						case BotStates.Connected:
							// The first space- or newline-separated token picks the reply; tokens
							// other than the three listed are ignored.
							split = pending.Split(new char[]{' ','\n'});
							switch(split[0] == null ? pending : split[0]) {
								case "*hello!":
									this.sendString("version 1061601 9 eggdrop v1.6.16+SSL <" + main.config.botName + ">\ntb " + this.botNick + "\ni " + this.botNick + " O E3\nel");
									break;
								case "pi":
									this.sendString("po");
									break;
								case "c":
									// CHAT! <username> A <msg>
									System.Text.RegularExpressions.Regex regx = new System.Text.RegularExpressions.Regex(@"c [^ ]+ A (?<msg>.+)");
									System.Text.RegularExpressions.Match m = regx.Match(pending);
									// The text after "c <name> A " is handed to the hub, which
									// relays it to the other clients according to its command. If
									// the pattern does not match, an empty string is passed.
									main.hub.MsgAllExcept(this, m.Groups["msg"].ToString());
									break;
							}
							break;
					}
				} // if(this.ConnectionStream.DataAvailable)

				// These counters advance on every pass, whether or not data arrived; only
				// timesNoData is reset by incoming data.
				timesNoData += 250;
				System.Threading.Thread.Sleep(250);

				tmpPingTimer -= 250;

				if(timesNoData == this.timeout) {
					this.exit = true;
				}
			}
		}

		/// <summary>
		/// Scans a snapshot of the hub's client list, skipping this client and clients with no user
		/// yet. The first client with the same name is closed when kick is set, and true is
		/// returned. Any exception during the scan is swallowed, and the result is false unless a
		/// match was found before it.
		/// </summary>
		private bool AlreadyConnected(string user, bool kick) {
			bool ret = false;
			try {
				// search through the client list
				foreach(Client cli in main.hub.connected.ToArray()) {
					if(cli != null && cli.user != null) {
						if(cli.user.Name == user && cli != this) {
							if(kick)
								cli.Close();
							ret = true;
							break;
						}
					}
				}
			} catch(Exception) {
			}
			if(ret) {
				return true;
			}
			return false;
		}

		public override string ToString() {
			return base.ToString();
		}
	}
}
