/*
 * Sorts one raw IRC line into a kind and hands its parsed fields to the matching handler in
 * ProcessMessages. It returns that handler's reply, or null when the input is null or no pattern
 * matches. Numeric server replies are tried first, then PING, then user messages such as PRIVMSG.
 */
namespace WelteVio.irc {
    using System;
    using System.Text.RegularExpressions;

    public class Commands {
        public static string processCmd(string command) {
            if (command == null) {
                return null;
            }
            string toSend = null;

            // The three patterns are built anew on every call.
            Regex serverMsg = new Regex(@"^:(?<server>\S+) (?<code>\d{3}) (?<mynick>\S+) (?<msg>.*)");
            Regex userMsg = new Regex(@":(?<nick>[^!]+)!(?<user>[^@]+)@(?<host>\S+) (?<cmd>\S+) (?<target>\S+) :(?<arg>.*)");
            Regex PING = new Regex(@"^PING :(?<arg>.*)");

            // IsMatch is tested on the raw line, but the Match is taken after carriage returns are
            // removed, so the captured groups carry no \r.
            if (serverMsg.IsMatch(command)) {
                // Silly carriage returns!
                Match match = serverMsg.Match(command.Replace("\r", ""));
                // The code group is always three digits, so the conversion cannot fail; for
                // example, ':srv 001 me :hi' gives server srv, code 1, mynick me and msg ':hi'.
                toSend = irc.ProcessMessages.ServerCodedMessage.receiveMessage(match.Groups["server"].ToString(), Convert.ToInt32(match.Groups["code"].ToString()), match.Groups["mynick"].ToString(), match.Groups["msg"].ToString());
            } else if (PING.IsMatch(command)) {
                // Unlike the other two branches, the PING line is matched exactly as it was
                // received.
                Match match = PING.Match(command);
                toSend = irc.ProcessMessages.PingMessage.receiveMessage(match.Groups["arg"].ToString());
            } else if (userMsg.IsMatch(command)) {
                // Silly carriage returns!
                Match match = userMsg.Match(command.Replace("\r", ""));
                // Only the arg group is trimmed before dispatch.
                toSend = irc.ProcessMessages.UserMessage.receiveMessage(match.Groups["nick"].ToString(), match.Groups["user"].ToString(), match.Groups["host"].ToString(), match.Groups["cmd"].ToString(), match.Groups["target"].ToString(), match.Groups["arg"].ToString().Trim());
            }

            return toSend;
        }
    }
}
