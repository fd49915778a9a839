/*
 * Signs a TOC client on with the configured AIM account on a background thread and routes incoming
 * messages to MessageHandler. Connecting is true from construction until Connect finishes, whether
 * or not sign-on succeeded. Disconnect waits for that thread, then signs off on another thread if
 * still connected. sendIm disconnects when a send throws.
 */
using System;

using Fluent.Toc;
using System.Threading;

namespace WelteVio.im.aim {
	/// <summary>
	/// Summary description for Aim.
	/// </summary>
	public class Aim {
		internal static string Prefix = "[AIM]";
		
		private TocClient tc;
		private Thread aim;

		private MessageHandler mh = null;
		private string user = main.config.aimUser;
		private string password = main.config.aimPassword;
		
		/// <summary>
		/// tc is assigned at the start of Connect on the connection thread, so it is null until
		/// that thread has begun.
		/// </summary>
		public bool Connected {
			get { return this.tc.Connected; }
		}

		private WelteVio.db.mysql.Database db = new WelteVio.db.mysql.Database();

		private bool connecting = false;
		public bool Connecting {
			get { return this.connecting; }
			// Assigning any value clears the flag; the value given is not used.
			set { this.connecting = false; }
		}

		public bool Reconnect = true;

		public Aim() {
			this.connecting = true;
			this.aim = new Thread(new ThreadStart(this.Connect));
			this.aim.Name = "AIM connection thread.";
			this.aim.Start();
		}

		private void Connect() {
			this.tc = new TocClient();
			
			Logger.Log(Prefix, "Logging in to TOC...");
			try {
				this.tc.SignOn(this.user, this.password);
				this.tc.StartListening();
				Logger.Log(Prefix, "Login completed.");
			} catch(Exception e) {
				Logger.Log(Prefix, "--Exception in Connect(): " + e.Message);
				Logger.Log(Prefix, "Login failed.");
			}
			
			// add the eventhandler to handle the incomming messages.
			this.mh = new MessageHandler(this.tc);
			// The handler is attached even after a failed sign-on, since the catch above only
			// logs.
			this.tc.Message += new MessageEventHandler(this.mh.OnMessage);
			
			this.connecting = false;
		}			

		public void Disconnect() {
			// Blocks until Connect has returned, so tc and the handler are in place before
			// checking Connected.
			this.aim.Join();
			
			if(this.tc.Connected) {
				Thread shutdown = new Thread(new ThreadStart(this.tc.SignOff));
				shutdown.Name = "AIM signoff thread";
				shutdown.Start();
			}
			Logger.Log(Prefix, "Logged out.");
		}

		public void sendIm(string recipient, string msg) {
			try {
				this.tc.Send(recipient, msg, false);
			} catch (Exception) {
				Logger.Log("Aim.sendIm exception...disconnecting.");
				this.Disconnect();
			}
		}
	}
}
