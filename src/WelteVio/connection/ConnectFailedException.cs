/*
 * Exception for a failed connection attempt, with an optional message.
 */
using System;
namespace WelteVio.connection {
	public class ConnectFailedException : Exception {
		public ConnectFailedException() : base() { }
		public ConnectFailedException(string msg) : base(msg) { }
	} // class
} // namespace
