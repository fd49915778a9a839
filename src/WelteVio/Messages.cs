namespace WelteVio.irc {
    public class Messages {
        /// <summary>
        /// Formats and sends to a channel. Text with newlines goes out as one PRIVMSG per line,
        /// because a newline would end the IRC line early.
        /// </summary>
        public static void sendToChan(string chan, string format, params object[] arg) {
            string toSend = string.Format(format, arg);
            if (toSend.IndexOf("\n") >= 0) {
                // If a multiline message is sent to this method, split it up into multiple lines
                foreach (string line in toSend.Split('\n')) {
                    sendIt(chan, line);
                }
                return;
            }
            sendIt(chan, toSend);
        }
        /// <summary>
        /// Same line splitting as sendToChan, but sent to a nick.
        /// </summary>
        public static void sendPrivMsg(string nick, string format, params object[] arg) {
            string toSend = string.Format(format, arg);
            if (toSend.IndexOf("\n") >= 0) {
                // If a multiline message is sent to this method, split it up into multiple lines
                foreach (string line in toSend.Split('\n')) {
                    sendIt(nick, line);
                }
                return;
            }
            sendIt(nick, toSend);
        }

        /// <summary>
        /// Every exception from the connection is swallowed, so callers never learn that a send
        /// failed.
        /// </summary>
        private static void sendIt(string destination, string msg) {
            try {
                main.ircConn.sendString("PRIVMSG {0} :{1}", destination, msg);
            } catch (System.Exception) {
                // swallow exceptions
            }
        }
    }
}
