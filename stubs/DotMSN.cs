// Stand-in for the DotMSN MSN Messenger client library: the MSN network is gone and no registry
// serves the library. It talks plain text lines over TCP to a peer on this machine (MSN_HOST,
// MSN_PORT; localhost 1863 by default), so that `nc -l 1863` or a test's listener stands for MSN.
//   sends:    USR <login> <password>   SYN   ADC <mail>   CHG NLN   MSG <mail> <line>   OUT
//   receives: ADD <mail> <name>        (that contact added the bot: it joins the reverse list)
//             MSG <mail> <name> <text> (a message; the first one from a contact opens its conversation)
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace DotMSN {
	public enum MSNList { RL }

	public enum MSNStatus { Online }

	public class MSNException : Exception {
		public MSNException(string message, Exception inner) : base(message, inner) { }
	}

	public class Contact {
		public string Mail;
		public string Name;

		public Contact(string mail, string name) {
			Mail = mail;
			Name = name;
		}
	}

	public class ContactEventArgs : EventArgs {
		public Contact Contact;
		public ContactEventArgs(Contact contact) { Contact = contact; }
	}

	public class ConversationEventArgs : EventArgs {
		public Conversation Conversation;
		public ConversationEventArgs(Conversation conversation) { Conversation = conversation; }
	}

	public class Message {
		public string Text;
		public Message(string text) { Text = text; }
	}

	public class MessageEventArgs : EventArgs {
		public Message Message;
		public Contact Sender;

		public MessageEventArgs(Contact sender, string text) {
			Sender = sender;
			Message = new Message(text);
		}
	}

	public class FileTransfer {
		public string FileName;
	}

	public class FileTransferInvitationEventArgs : EventArgs {
		public bool Accept;
		public FileTransfer FileTransfer;
	}

	public class FileTransferHandler {
		private Conversation conversation;
		public FileTransferHandler(Conversation conversation) { this.conversation = conversation; }

		// the peer has no file transfer: the file's lines go as messages
		public void TransferFile(string mail, string filename) {
			// The mail argument is ignored; the lines go to this conversation's contact.
			conversation.SendMessage(File.ReadAllText(filename));
		}
	}

	public class Conversation {
		public delegate void ContactJoinHandler(Conversation sender, ContactEventArgs e);
		public delegate void ContactLeaveHandler(Conversation sender, ContactEventArgs e);
		public delegate void MessageReceivedHandler(Conversation sender, MessageEventArgs e);

		public event ContactJoinHandler ContactJoin;
		public event ContactLeaveHandler ContactLeave;
		public event MessageReceivedHandler MessageReceived;

		private Messenger messenger;
		private Contact contact;
		public object ClientData;
		public FileTransferHandler FileTransferHandler;

		public Conversation(Messenger messenger, Contact contact) {
			this.messenger = messenger;
			this.contact = contact;
			FileTransferHandler = new FileTransferHandler(this);
		}

		public Messenger Messenger {
			get { return messenger; }
		}

		public void SendMessage(string text) {
			foreach(string line in text.Split('\n'))
				messenger.SendLine("MSG " + contact.Mail + " " + line.TrimEnd('\r'));
		}

		public void Close() {
			messenger.EndConversation(contact.Mail);
		}

		internal void Joined() {
			if(ContactJoin != null)
				ContactJoin(this, new ContactEventArgs(contact));
		}

		internal void Received(string text) {
			if(MessageReceived != null)
				MessageReceived(this, new MessageEventArgs(contact, text));
		}
	}

	public class Messenger {
		public delegate void ReverseAddedHandler(Messenger sender, ContactEventArgs e);
		public delegate void ConversationCreatedHandler(Messenger sender, ConversationEventArgs e);
		public delegate void SynchronizationCompletedHandler(Messenger sender, EventArgs e);

		public event ReverseAddedHandler ReverseAdded;
		public event ConversationCreatedHandler ConversationCreated;
		public event SynchronizationCompletedHandler SynchronizationCompleted;

		public Contact Owner;
		private TcpClient tcp;
		private StreamWriter writer;
		private Hashtable contacts = new Hashtable();
		private ArrayList reverseList = new ArrayList();
		private Hashtable conversations = new Hashtable();

		public void Connect(string login, string password) {
			string host = Environment.GetEnvironmentVariable("MSN_HOST");
			string port = Environment.GetEnvironmentVariable("MSN_PORT");
			try {
				tcp = new TcpClient(host == null ? "localhost" : host, port == null ? 1863 : Convert.ToInt32(port));
			} catch(SocketException e) {
				throw new MSNException("Could not reach the MSN server: " + e.Message, e);
			}
			writer = new StreamWriter(tcp.GetStream());
			writer.AutoFlush = true;
			Owner = new Contact(login, login);
			SendLine("USR " + login + " " + password);

			Thread listener = new Thread(new ThreadStart(Listen));
			listener.IsBackground = true;
			listener.Start();
		}

		/// <summary>
		/// SynchronizationCompleted is raised right after SYN is written, without waiting for any
		/// reply; in DotMSN the event follows the server's list.
		/// </summary>
		public void SynchronizeList() {
			SendLine("SYN");
			if(SynchronizationCompleted != null)
				SynchronizationCompleted(this, EventArgs.Empty);
		}

		public IEnumerable GetListEnumerator(MSNList list) {
			lock(reverseList) {
				return new ArrayList(reverseList);
			}
		}

		public void AddContact(string mail) {
			SendLine("ADC " + mail);
		}

		public Contact GetContact(string mail) {
			lock(contacts) {
				if(!contacts.ContainsKey(mail))
					contacts[mail] = new Contact(mail, mail);
				return (Contact)contacts[mail];
			}
		}

		public Conversation RequestConversation(string mail) {
			return Open(GetContact(mail));
		}

		/// <summary>
		/// The status argument is ignored; online is always sent.
		/// </summary>
		public void SetStatus(MSNStatus status) {
			SendLine("CHG NLN");
		}

		public void CloseConnection() {
			if(tcp == null)
				return;
			try {
				SendLine("OUT");
			} catch(IOException) {
			}
			tcp.Close();
		}

		internal void SendLine(string line) {
			lock(writer) {
				writer.Write(line + "\n");
			}
		}

		internal void EndConversation(string mail) {
			lock(conversations) {
				conversations.Remove(mail);
			}
		}

		// the conversation with a contact, opened (ConversationCreated, then ContactJoin) when there is none
		private Conversation Open(Contact contact) {
			Conversation conversation;
			lock(conversations) {
				conversation = (Conversation)conversations[contact.Mail];
				if(conversation != null)
					return conversation;
				conversation = new Conversation(this, contact);
				conversations[contact.Mail] = conversation;
			}
			if(ConversationCreated != null)
				ConversationCreated(this, new ConversationEventArgs(conversation));
			conversation.Joined();
			return conversation;
		}

		private void Listen() {
			StreamReader reader = new StreamReader(tcp.GetStream());
			string line;
			try {
				while((line = reader.ReadLine()) != null) {
					string[] parts = line.Split(new char[] { ' ' }, 4);
					try {
						if(parts[0] == "ADD" && parts.Length >= 3) {
							Contact contact = GetContact(parts[1]);
							contact.Name = line.Substring(parts[0].Length + parts[1].Length + 2);
							lock(reverseList) {
								reverseList.Add(contact);
							}
							if(ReverseAdded != null)
								ReverseAdded(this, new ContactEventArgs(contact));
						} else if(parts[0] == "MSG" && parts.Length == 4) {
							Contact contact = GetContact(parts[1]);
							contact.Name = parts[2];
							Open(contact).Received(parts[3]);
						}
					} catch(Exception e) {
						Console.WriteLine("DotMSN stand-in: event handler threw: " + e.Message);
					}
				}
			} catch(IOException) {
			} catch(ObjectDisposedException) {
			}
		}
	}
}
