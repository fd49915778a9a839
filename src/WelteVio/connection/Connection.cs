using System;
using System.Text;
using System.Net.Sockets;
namespace WelteVio.connection {
/// <summary>
/// Base for socket connections; subclasses set sock and ConnectionStream.
/// </summary>
public abstract class Connection {
	
	#region "variables"
	protected NetworkStream ConnectionStream = null;
	protected int TcpBufferSize = 8192;
	protected Socket sock = null;
	#endregion
	
	#region "Methods"
		#region "ready()"
		/**
		* public bool ready()
		*
		* Checks if the socket is in a ready state.
		*/
		public bool ready() {
			// A zero timeout returns at once; readable also covers a peer that has closed.
			return sock.Poll(0, SelectMode.SelectRead);
		}
		#endregion
	
		#region "hasData()"
		/**
		* public bool hasData()
		*
		* Checks if the connection's network stream has data available to be read.
		*/
		public bool hasData() {
			if(!isOpen() || !ready() || !ConnectionStream.DataAvailable)
				return false;
			return true;
		}
		#endregion
	
		#region "sendString()"
		/**
		* public void sendString(string format, params object[] arg)
		*
		* Sends a string to the remote host.
		*/		
		public void sendString(string format, params object[] arg) {
			// Does nothing when no socket is set.
			if(!isOpen()) return;
			string tmp = arg.Length == 0 ? format : String.Format(format, arg);
			try {
				ASCIIEncoding encoding = new ASCIIEncoding();
				byte[] bytes = encoding.GetBytes(tmp);
				ConnectionStream.Write(bytes, 0, bytes.Length);
			} catch (Exception ex) {
				throw new WelteVio.connection.SendFailedException("Could not send data to the network stream.\n\n" +
						"StackTrace: " + ex.StackTrace);
			} // try-catch
		} // sendString()
		#endregion
		
		#region "getPendingData()"
		/**
		* public String getPendingData()
		*
		* Grabs all the pending network stream data, if there is any.
		* Will return null if there is none.
		*/
		public string getPendingData() {
			// One read of at most TcpBufferSize (8192) bytes, so a longer or split line comes back
			// in pieces.
			if(!isOpen() || !hasData()) return null;
			string byteLine = "";
			int bytes = 0;
			byte[] data = new byte[TcpBufferSize];
			try {
				bytes = ConnectionStream.Read(data, 0, TcpBufferSize);
			} catch (Exception) {
				return null;
			} // try-catch

			// Each byte becomes the char with the same code, so values 0-255 pass through
			// unchanged.
			for(int i = 0; i < bytes; i++)
				byteLine = byteLine + Convert.ToChar(data[i]);

			return byteLine;
		} // getPendingData()
		#endregion
	
		#region "Close()"
		public void Close() {
			if(ConnectionStream != null) ConnectionStream.Close();
			if(sock != null) sock.Close();
		} // Close()
		#endregion
	
		#region "ToString()"
		public override string ToString() {
			// Host part only: the text before the first ':'.
			return sock.RemoteEndPoint.ToString().Split(':')[0];
		}
		#endregion
	
		#region "isOpen()"
		public bool isOpen() {
			// Open means a socket has been set; Close leaves it set.
			if(sock != null) return true;
			return false;
		}
		#endregion
	
	#endregion
}; // class
} // namespace
