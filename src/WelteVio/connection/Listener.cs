using System;
using System.Net;
using System.Net.Sockets;
namespace WelteVio.connection {
	/// <summary>
	/// Wraps a TcpListener; Open must succeed before Pending or AcceptSocket.
	/// </summary>
	public class Listener : Connection {

		#region "variables"
		private TcpListener server = null;

		#endregion

		#region "properties"
		public EndPoint IPEndpoint {
			get {
				return server.LocalEndpoint;
			} // get
		} // IPEndpoint

		public bool Pending {
			get {
				return server.Pending();
			} // get
		} // Pending
		#endregion
	
		#region "Listener()"

		/**
		 * public Listener(int port)
		 *
		 * This is the constructor for the server. It requires the port number that the server
		 * will listen on.
		 */
		public Listener(int port) {
			server = new TcpListener(IPAddress.Any, port);
		} // Listener()

		public Listener(System.Net.IPAddress ipa, int port) {
			server = new TcpListener(ipa, port);
		}
		
		public Listener(System.Net.IPEndPoint ipep) {
			server = new TcpListener(ipep);
		}
		#endregion
	
		#region "Open()"
		public void Open() {
			try {
				// Start failures, such as a port already in use, are swallowed.
				server.Start();
			} catch (Exception) { }
		} // Open()
		
		#endregion
	
		#region "AcceptSocket()"
		public Socket AcceptSocket() {
			return server.AcceptSocket();
		} // AcceptSocket()
		#endregion
	
		#region "isOpen()"
		/// <summary>
		/// Hides Connection.isOpen; a call through a Connection reference still uses the base
		/// version. True once constructed, whether or not Open succeeded.
		/// </summary>
		public new bool isOpen() {
			if(server == null)
				return false;
			return true;
		}
		#endregion
	}
}
