/*
 * Builds the reply to an IRC PING by echoing its argument, so "abc" gives "PONG :abc".
 */
namespace WelteVio.irc.ProcessMessages
{
	public class PingMessage
	{
		public static string receiveMessage(string arg)
		{
			return "PONG :" + arg;
		}
	}
}
