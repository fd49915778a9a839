/*
 * Turns numeric IRC replies into a response line: 433 gives a NICK line with the alternate nick,
 * and every other code gives null.
 */
namespace WelteVio.irc.ProcessMessages
{
	public class ServerCodedMessage
	{
		public static string receiveMessage(string server, int code, string mynick, string msg)
		{
			switch(code)
			{
				case 433:
					return "NICK " + main.config.ircAltNick;
				case 372:
					// "Motd",
					return null;
				default:
					return null;
			}
		}
	}
}
