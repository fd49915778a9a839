namespace WelteVio.irc.ProcessMessages
{
	public class PingMessage
	{
		public static string receiveMessage(string arg)
		{
			string pong = "PONG :" + arg;
			return pong;
		}
	}
}
