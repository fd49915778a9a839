/*
 * Runs an MSN session on its own thread. StartMSN registers event handlers, connects, synchronizes
 * the contact list and adds every contact on the reverse list. It then idles until synchronization
 * completes or Close is called. Each new conversation gets join, leave and message handlers.
 * Joined contacts are stored in conversations as pairs of conversation and event args, and sendMsg
 * searches them before requesting a new conversation.
 */
using System;
using System.Collections;
using System.Threading;

using DotMSN;

namespace WelteVio.im.msn {
	/// <summary>
	/// Summary description for Msn.
	/// </summary>
	public class Msn {
		internal static string Prefix = "[MSN]";
		
		private Thread msn;
	
		private MessageHandler messageHandler;
		/// <summary>
		/// Becomes true only after Connect succeeds.
		/// </summary>
		public bool Connected;
		private Messenger messenger = new Messenger();
		
		private string login = WelteVio.main.config.msnUser;
		private string pass = WelteVio.main.config.msnPassword;

		private ArrayList conversations = new ArrayList();
		/// <summary>
		/// Set by OnSynchronizationCompleted or Close; it ends StartMSN's idle loop.
		/// </summary>
		bool canQuitThread = false;

		public bool Connecting = false;
		public bool Reconnect = true;
		
		public Msn() {
			this.Connected = false;
			this.Connecting = true;
			
			this.messageHandler = new MessageHandler();
			
			this.msn = new Thread(new ThreadStart(this.StartMSN));
			this.msn.Name = "MSN connection thread.";
			this.msn.Start();
		}
		
		public void StartMSN() {
			// Replaces the Messenger created by the field initializer, so the handlers below
			// attach to this new instance.
			this.messenger = new Messenger();
			try {
				this.messenger.ReverseAdded += new Messenger.ReverseAddedHandler(this.ReverseAdded);
				this.messenger.ConversationCreated += new Messenger.ConversationCreatedHandler(this.ConversationCreated);
				this.messenger.SynchronizationCompleted += new Messenger.SynchronizationCompletedHandler(this.OnSynchronizationCompleted);
			
				this.messenger.Connect(this.login, this.pass);
				Logger.Log(Prefix, "Connected succesfully.");
				this.Connected = true;
				this.messenger.SynchronizeList();
				foreach(Contact c in this.messenger.GetListEnumerator(MSNList.RL)) {
					this.messenger.AddContact(c.Mail);
				}
			} catch(MSNException e) {
				Logger.Log(Prefix, "Connection failed: " + e.ToString());
			}
			this.Connecting = false;

			while(!this.canQuitThread) {
				System.Threading.Thread.Sleep(250);
			}
		}

		/// <summary>
		/// Anyone who adds this account is added back.
		/// </summary>
		private void ReverseAdded(Messenger sender, ContactEventArgs e) {
			sender.AddContact(e.Contact.Mail);
		}

		private void ConversationCreated(Messenger sender, ConversationEventArgs e) {
			e.Conversation.ContactJoin += new Conversation.ContactJoinHandler(this.ContactJoined);
			e.Conversation.ContactLeave += new Conversation.ContactLeaveHandler(this.ContactLeft);
			e.Conversation.MessageReceived += new DotMSN.Conversation.MessageReceivedHandler(messageHandler.MessageReceived);
		}
		
		private void ContactJoined(Conversation sender, ContactEventArgs e) {
			// Index 0 holds the Conversation and index 1 the ContactEventArgs;
			// FindConversationWith and sendMsg cast by these positions.
			ArrayList al = new ArrayList(); // create a new ArrayList, with conversation and contactargs in it
			al.Add(sender);
			al.Add(e);
 
			this.conversations.Add(al);

			try {
				// auto-add people
				this.messenger.AddContact(e.Contact.Mail);
			} catch {
			}
		}

		private void ContactLeft(Conversation sender, ContactEventArgs e) {			
			// Matches by display name. When nothing matches, FindConversationWith returns null and
			// Remove leaves the list unchanged.
			this.conversations.Remove(FindConversationWith(e.Contact.Name));
		}

		private void OnSynchronizationCompleted(Messenger sender, System.EventArgs e) {
			// Setting the status online also releases the connection thread from its idle loop.
			this.messenger.SetStatus(MSNStatus.Online);
			this.canQuitThread = true;
		}

		private void FileTransferHandler_FileTransferInvitation(FileTransferHandler sender, FileTransferInvitationEventArgs e) {
			// Accept the invitation (in our case this will always be SEND)
			e.Accept = true;
			Logger.Log(Prefix,"Invited filetransfer " + e.FileTransfer.FileName);
		}

		/// <summary>
		/// Returns the first pair whose contact name or mail equals nick, or null if none does.
		/// </summary>
		public ArrayList FindConversationWith(string nick) {
			foreach(ArrayList al in this.conversations) {
				if(((ContactEventArgs)al[1]).Contact.Name == nick ||
					((ContactEventArgs)al[1]).Contact.Mail == nick) {
					return al;
				}
			}
			return null;
		}
		
		public void sendMsg(string to, string msg) {
			ArrayList al = FindConversationWith(to);
			if(al != null) {
				if(((ContactEventArgs)al[1]).Contact.Name == to ||
					((ContactEventArgs)al[1]).Contact.Mail == to) {
					((Conversation)al[0]).SendMessage(msg.Replace("\n", "\r\n"));
					return;
				}
			}
			// With no stored conversation, a new one is requested for the contact's mail, and the
			// message is sent only if a conversation came back.
			if(al == null) {
				Contact c = this.messenger.GetContact(to);
				
				Conversation conv = messenger.RequestConversation(c.Mail);
				if(conv != null) {
					conv.SendMessage(msg.Replace("\n", "\r\n"));
				}
			}
		}
		
		/// <summary>
		/// Closes every stored conversation, then runs Close on a separate thread so the caller
		/// does not wait for the join.
		/// </summary>
		public void Disconnect() {
			foreach(ArrayList al in this.conversations) {
				((Conversation)al[0]).Close();
			}
			Thread quitting = new Thread(new ThreadStart(this.Close));
			quitting.Name = "MSN close thread";
			quitting.Start();
		}

		public void Close() {
			this.canQuitThread = true;
			// Waits at most 500 ms for the connection thread before closing the connection anyway.
			this.msn.Join(500);

			this.messenger.CloseConnection();
		}

		private void filetransferConversation_ContactJoin(Conversation sender, ContactEventArgs e) {
			this.SendFile(sender, e.Contact, (string)sender.ClientData);
		}

		private void SendFile(Conversation conversation, Contact contact, string filename) {
			conversation.FileTransferHandler.TransferFile(contact.Mail, filename);
		}
	}
}
