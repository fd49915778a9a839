using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Timers;

namespace WelteVio.irc {
	/// <summary>
	/// Summary description for Client.
	/// </summary>
	public class Client : connection.Connection {
		private string DefaultHost = WelteVio.main.config.ircServer;
		/// <summary>
		/// The port is read as a short, so values above 32767 throw OverflowException.
		/// </summary>
		private int DefaultPort = Convert.ToInt16(WelteVio.main.config.ircPort);

		#region Constructor
		public Client() {
		}

		public Client(string host) {
			DefaultHost = host;
		}

		public Client(int port) {
			DefaultPort = port;
		}

		public Client(string host, int port) {
			DefaultHost = host;
			DefaultPort = port;
		}
		#endregion

		/// <summary>
		/// Only the first resolved address is used. Only a SocketException becomes
		/// ConnectFailedException; other errors pass through.
		/// </summary>
		public void Open() {
			// do the whole socket-network stream setup
			if(isOpen())
				// If the connection is already open, we'll just return and pretend we did it
				return;
			// We'll try to open a connection here. Resolve the hostname first
			try {
				IPHostEntry ipe = Dns.Resolve(DefaultHost);
				IPAddress [] addr = ipe.AddressList;
				IPEndPoint server = new IPEndPoint(addr[0], DefaultPort);
				
				sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				sock.Connect(server);
				
				ConnectionStream = new NetworkStream(sock, FileAccess.Read | FileAccess.Write);
			} catch(SocketException) {
				// Something went wrong! Throw a ConnectFailed exception.
				throw new connection.ConnectFailedException("Connection to server timed out.");
			}
		}			

		/// <summary>
		/// The line is dropped without error when not open. With no arguments the format is sent as
		/// is, so braces in plain text don't trip String.Format.
		/// </summary>
		public void sendString(string format, params object[] arg) {
			if(!isOpen())
				return;
			string send = arg.Length == 0 ? format : String.Format(format, arg);
			try {
				// ASCII encoding turns each non-ASCII character into '?'. Every line ends with
				// CRLF.
				System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
				byte[] data = enc.GetBytes(send + "\r\n");
				this.ConnectionStream.Write(data, 0, data.Length);
			} catch(Exception ex) {
				throw new connection.SendFailedException("Could not send data to the network stream.\n\nStackTrace: " + ex.StackTrace);
			}
		}

		public override string ToString() {
			return base.ToString();
		}
	}
}
