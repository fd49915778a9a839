/*
 * Sends the sender a fixed, multi-line summary of commands built with the configured prefix. It
 * uses the SendMsg overload without a channel. On the IRC paths the text would be split at each
 * newline into separate messages, while AIM and MSN receive it as one string.
 */
namespace WelteVio.triggers {
    public class Help : Trigger {
        public void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type) {
            string helpMsg = "Valid commands for me:\n" +
                main.preCmd + "addcheck [check] :: tells me to start checking for a certain string\n" +
                main.preCmd + "checks :: lists what I'm currently watching out for\n" +
                main.preCmd + "remcheck [check]:: tells me to remove one of the checks\n" +
                main.preCmd + "help :: this message\n" +
                main.preCmd + "pre -or- " + main.preCmd + "pred -or- " + main.preCmd + "check -or- " + main.preCmd + "dupe [search] :: Checks the release database for all releases matching [string]";

            managers.messages.Messages.SendMsg(nick, helpMsg, type);
        }
    }
}
