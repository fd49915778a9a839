/*
 * Wraps an accepted socket as a Connection that reads and writes through a NetworkStream; ToString
 * adds nothing to the base version.
 */
using System.Net.Sockets;

namespace WelteVio.telnet {
    public class Client : WelteVio.connection.Connection {
		
		public Client(Socket sock) {
            this.sock = sock;			
            ConnectionStream = new NetworkStream(sock, System.IO.FileAccess.ReadWrite);
		}
        public override string ToString() {
            return base.ToString();
        }
	}
}
