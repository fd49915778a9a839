/*
 * Sends an outgoing reply to an IRC channel, an IRC private message, AIM or MSN, chosen by the
 * trigger type, so triggers need not know which network they are answering on.
 */
namespace WelteVio.managers.messages {
    public class Messages {
        /// <summary>
        /// This overload passes no channel, so with ircPublic it sends nothing; it only suits the
        /// private and instant-message types.
        /// </summary>
        public static void SendMsg(string nick, string msg, triggers.TriggerTypes type) {
            SendMsg(nick, null, msg, type);
        }

        public static void SendMsg(string chan, string msg) {
            SendMsg(null, chan, msg, triggers.TriggerTypes.ircPublic);
        }

        /// <summary>
        /// Each case returns silently when its required target or the message is null, and a type
        /// without a case sends nothing.
        /// </summary>
        public static void SendMsg(string nick, string chan, string msg, triggers.TriggerTypes type) {
            switch (type) {
                case triggers.TriggerTypes.ircPublic:
                    if (chan == null || msg == null)
                        return;

                    // The text goes in as a format argument, so any braces in it are not read as
                    // placeholders.
                    irc.Messages.sendToChan(chan, "{0}", msg);
                    break;
                case triggers.TriggerTypes.ircPrivate:
                    if (nick == null || msg == null)
                        return;

                    irc.Messages.sendPrivMsg(nick, "{0}", msg);
                    break;
                case triggers.TriggerTypes.Aim:
                    if (nick == null || msg == null)
                        return;

                    main.aimConn.sendIm(nick, msg);
                    break;
                case triggers.TriggerTypes.Msn:
                    if (nick == null || msg == null)
                        return;

                    main.msnConn.sendMsg(nick, msg);
                    break;
            }
        }
    }
}
