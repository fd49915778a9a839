// Stand-in for the Fluent.Toc AIM (TOC) client library: the AIM network is gone and no registry
// serves the library. It talks plain text lines over TCP to a peer on this machine (TOC_HOST,
// TOC_PORT; localhost 5190 by default), so that `nc -l 5190` or a test's listener stands for AIM.
//   sends:    toc_signon <user> <password>      toc_send_im <to> <message>[ auto]
//   receives: IM_IN:<from>:<T|F>:<message>      (T: an automatic response)
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Fluent.Toc {
	public delegate void MessageEventHandler(object sender, MessageEventArgs e);

	public class MessageEventArgs : EventArgs {
		public string From;
		public string Message;
		public bool AutoResponse;

		public MessageEventArgs(string from, string message, bool autoResponse) {
			From = from;
			Message = message;
			AutoResponse = autoResponse;
		}
	}

	public class TocClient {
		private TcpClient tcp;
		private StreamWriter writer;
		private string screenName;

		public event MessageEventHandler Message;

		public bool Connected {
			get { return tcp != null && tcp.Connected; }
		}

		public string ScreenName {
			get { return screenName; }
		}

		public void SignOn(string user, string password) {
			string host = Environment.GetEnvironmentVariable("TOC_HOST");
			string port = Environment.GetEnvironmentVariable("TOC_PORT");
			tcp = new TcpClient(host == null ? "localhost" : host, port == null ? 5190 : Convert.ToInt32(port));
			writer = new StreamWriter(tcp.GetStream());
			writer.AutoFlush = true;
			screenName = user;
			SendLine("toc_signon " + user + " " + password);
		}

		public void StartListening() {
			Thread listener = new Thread(new ThreadStart(Listen));
			listener.IsBackground = true;
			listener.Start();
		}

		private void Listen() {
			StreamReader reader = new StreamReader(tcp.GetStream());
			string line;
			try {
				while((line = reader.ReadLine()) != null) {
					string[] parts = line.Split(new char[] { ':' }, 4);
					if(parts.Length < 4 || parts[0] != "IM_IN" || Message == null)
						continue;
					try {
						Message(this, new MessageEventArgs(parts[1], parts[3], parts[2] == "T"));
					} catch(Exception e) {
						Console.WriteLine("Fluent.Toc stand-in: message handler threw: " + e.Message);
					}
				}
			} catch(IOException) {
			} catch(ObjectDisposedException) {
			}
			tcp.Close();
		}

		public void Send(string to, string message) {
			Send(to, message, false);
		}

		public void Send(string to, string message, bool auto) {
			SendLine("toc_send_im " + to + " " + message.Replace("\r", "").Replace("\n", "<br>") + (auto ? " auto" : ""));
		}

		private void SendLine(string line) {
			if(!Connected)
				throw new InvalidOperationException("Not signed on.");
			lock(writer) {
				writer.Write(line + "\n");
			}
		}

		public void SignOff() {
			if(tcp != null)
				tcp.Close();
		}
	}
}
