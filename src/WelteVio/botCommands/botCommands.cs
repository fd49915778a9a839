/*
 * Interprets text commands that arrive from a telnet client, an AIM (TOC) client or an MSN
 * conversation, and acts on the IRC connection, the user store or the hub. Each public
 * processCommand overload records its source connection, clears the other two, and then calls the
 * private dispatcher, so reply always answers through the latest source. Because that per-call
 * state is kept in fields, one instance handles one command at a time. Any exception thrown inside
 * a command is turned into a one-line error reply.
 */
using System;
namespace WelteVio.botCommands {
	public class botCommands {
		/***
		 * 
		 * Telnet Command
		 * 
		 ***/
		public void processCommand(string cmd, string[] args, WelteVio.telnet.Client client) {
			telnetConn = client;
			aimConn = null;
			msnConn = null;
			processCommand(cmd, args);
		}
		private WelteVio.telnet.Client telnetConn = null;

		/***
		 * 
		 * AIM Command
		 * 
		 ***/
		public void processCommand(string cmd, string[] args, Fluent.Toc.TocClient client, string replyTo) {
			aimConn = client;
			telnetConn = null;
			msnConn = null;
			this.replyTo = replyTo;
			processCommand(cmd, args);
		}
		private Fluent.Toc.TocClient aimConn = null;
		
		/***
		 * 
		 * MSN Command
		 * 
		 ***/
		public void processCommand(string cmd, string[] args, DotMSN.Conversation client, string replyTo) {
			msnConn = client;
			aimConn = null;
			telnetConn = null;
			this.replyTo = replyTo;
			processCommand(cmd, args);
		}
		private DotMSN.Conversation msnConn = null;

		/***
		 * 
		 * Helper functions
		 * 
		 ***/
		// mostly for PMs
		private void reply(string msg) {
			// Uses the first connection that is not null; telnet replies end with a line break and
			// a "> " prompt.
			if(telnetConn != null) telnetConn.sendString(msg + "\n\r> ");
			else if(aimConn != null) aimConn.Send(replyTo, msg, false);
			else msnConn.SendMessage(msg);
		}
		private void replyToAll(string msg) {
			// Broadcasts only when the command came from telnet, tagged with the client's string
			// form; other sources get no output.
			if(telnetConn != null) WelteVio.telnet.Server.sendToAll("<" + telnetConn + "> " + msg + "\n\r");
			// no AIM version because, I mean, come ON.
		}
		private void logOut() {
			if(telnetConn != null) WelteVio.telnet.Server.logOut(telnetConn);
		}

		/***
		 * 
		 * Actual work function
		 * 
		 ***/
		private string replyTo = null;
		private void processCommand(string cmd, string[] args) {
			try {
				switch(cmd.ToLower()) {
					case "join":
						// The first argument must start with '#'. A JOIN line is sent only when
						// there are exactly one or two arguments, and the second one is appended
						// after the channel.
						if(args.Length == 0 || !args[0].StartsWith("#")) {
							reply("Invalid channel format. Syntax: join [channel]");
						} else {
							if(args.Length == 1) WelteVio.main.ircConn.sendString("JOIN " + args[0]);
							else if(args.Length == 2) WelteVio.main.ircConn.sendString("JOIN " + args[0] + " " + args[1]);
							reply("Joined " + args[0]);
						}
						break;
					case "part":
						if(args.Length == 0 || !args[0].StartsWith("#")) {
							reply("Invalid channel format. Syntax: part [channel]");
						} else {
							WelteVio.main.ircConn.sendString("PART " + args[0]);
							reply("Parted " + args[0]);
						}
						break;
					case "say":
						if(args.Length == 0 || !args[0].StartsWith("#")) {
							reply("Invalid channel format. Syntax: say [channel] [msg]");
						} else if(args.Length < 2) {
							reply("Invalid say format. Syntax: say [channel] [msg]");
						} else {
							string tmp = "";
							// Rejoins the words after the channel with single spaces; for example,
							// args "#c", "hi", "there" send "PRIVMSG #c :hi there".
							for(int loop = 1; loop < args.Length; loop++) tmp += " " + args[loop];
							WelteVio.main.ircConn.sendString("PRIVMSG " + args[0] + " :" + tmp.Trim());
							reply("Said to " + args[0] + ": " + tmp.Trim());
						}
						break;
					case "quit":
						logOut();
						break;
					case "die":
						// The reply is sent before the IRC connection closes and
						// WelteVio.main.exit is raised.
						reply("But I don't wanna di--");
						WelteVio.main.ircConn.Close();
						WelteVio.main.exit = true;
						break;
					case "chpass":
						if(args.Length != 2) {
							reply("Invalid chpass syntax. Correct: chpass [user] [pass]");
						} else {
							WelteVio.Hub.Users.User usr = WelteVio.main.u.getUser(args[0]);
							if(usr == null) reply("Can't find that user. Sorry.");
							else {
								usr.setPass(args[1]);
								// setPass changes only memory; Save writes the new password to the
								// user's file.
								usr.Save();
								reply("Changed password for " + args[0] + " succesfully.");
							}
						}
						break;
					case "chrecv":
						try {
							if(args.Length != 2) {
								reply("Invalid chrecv syntax. Correct: chrecv [user] [numeric receive]");
							} else {
								// Parses once purely to validate, so non-numeric input throws
								// before the user lookup and the inner catch replies with the
								// format hint.
								Convert.ToInt32(args[1]);
								WelteVio.Hub.Users.User usr = WelteVio.main.u.getUser(args[0]);
								if(usr == null) reply("Can't find that user. Sorry.");
								else {
									usr.setReceives(Convert.ToInt32(args[1]));
									usr.Save();
									reply("Changed receives for " + args[0] + " succesfully.");
								}
							}
						} catch (Exception) {
							reply("Make sure you use the right receives format! It's numeric!");
						}
						break;
					case "msg":
						if(args.Length < 2) {
							reply("Syntax: msg [user] [msg]");
						} else {
							string msg = "";
							// Unlike say, each word gets a trailing space, so the message ends
							// with one. MsgOnly returning false is reported as the user not being
							// connected.
							for(int loop = 1; loop < args.Length; loop++) msg += args[loop] + " ";
							if(WelteVio.main.hub.MsgOnly(args[0], msg)) reply("Sent message to " + args[0] + ": " + msg);
							else reply("User " + args[0] + " isn't connected.");
						}
						break;
					default:
						// Blank input is ignored, and any other unrecognised text is broadcast as
						// chat.
						if(cmd.Trim() == "")
							break;
						replyToAll(cmd + " " + String.Join(" ", args) + "\r\n");
						break;
								
				} // switch cmd.ToLower
			} catch (Exception e) {
				// Shows only the first line of the exception message.
				reply("Sorry, " + cmd + " failed: " + e.Message.Split('\n')[0]);
			} // try
		} // processCommand
	} // class
} // namespace
