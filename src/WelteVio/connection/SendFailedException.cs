/*
 * Exception that Connection.sendString throws when writing to its stream fails.
 */
using System;
namespace WelteVio.connection {
	public class SendFailedException : Exception {
		public SendFailedException() : base() { }
		public SendFailedException(string msg) : base(msg) { }
	} // class
} // namespace
