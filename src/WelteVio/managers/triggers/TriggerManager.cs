/*
 * Maps command words to trigger classes for each message source, and runs them. The constructor
 * fills a list of entries. call lowercases the command, scans for the first entry with the same
 * word and type, has MasterTriggerManager build a fresh trigger from the class name, and executes
 * it. Any exception from the lookup or the execution is logged and answered with an error message
 * to the sender.
 */
using System.Collections;

namespace WelteVio.managers.triggers {
    public class TriggerManager {
        /// <summary>
        /// Entries are kept in registration order and Find returns the first match, so a duplicate
        /// word and type registered later would never be reached.
        /// </summary>
        private ArrayList Triggers = new ArrayList();

        public TriggerManager() {
            setDefaultTriggers();
        }

        /// <summary>
        /// A word works only for the types listed with it. For example, pre answers on Aim and Msn
        /// but not on IRC, while r, recon and reconnect answer on all four types. Class names must
        /// exactly match a class in WelteVio.triggers, because they are resolved by name.
        /// </summary>
        private void setDefaultTriggers() {
            // addcheck
            Add("AddCheck", "addcheck", TriggerTypes.Aim);
            Add("AddCheck", "addcheck", TriggerTypes.Msn);

            // checks
            Add("Checks", "checks", TriggerTypes.Aim);
            Add("Checks", "checks", TriggerTypes.Msn);

            // delpre
            Add("Delpre", "d", TriggerTypes.Aim);
            Add("Delpre", "d", TriggerTypes.Msn);
            Add("Delpre", "del", TriggerTypes.Aim);
            Add("Delpre", "del", TriggerTypes.Msn);
            Add("Delpre", "delpre", TriggerTypes.Aim);
            Add("Delpre", "delpre", TriggerTypes.Msn);

            // discon/disconnect
            Add("Discon", "discon", TriggerTypes.Aim);
            Add("Discon", "discon", TriggerTypes.Msn);
            Add("Discon", "discon", TriggerTypes.ircPublic);
            Add("Discon", "discon", TriggerTypes.ircPrivate);
            Add("Discon", "disconnect", TriggerTypes.Aim);
            Add("Discon", "disconnect", TriggerTypes.Msn);
            Add("Discon", "disconnect", TriggerTypes.ircPublic);
            Add("Discon", "disconnect", TriggerTypes.ircPrivate);

            // dbstats
            Add("Dbstats", "dbstats", TriggerTypes.Aim);
            Add("Dbstats", "dbstats", TriggerTypes.Msn);

            // help
            Add("Help", "help", TriggerTypes.Aim);
            Add("Help", "help", TriggerTypes.Msn);

            // last
            Add("Last", "last", TriggerTypes.Aim);
            Add("Last", "last", TriggerTypes.Msn);

            // pre
            Add("Pre", "dupe", TriggerTypes.Aim);
            Add("Pre", "dupe", TriggerTypes.Msn);
            Add("Pre", "pre", TriggerTypes.Aim);
            Add("Pre", "pre", TriggerTypes.Msn);
            Add("Pre", "pred", TriggerTypes.Aim);
            Add("Pre", "pred", TriggerTypes.Msn);
            Add("Pre", "check", TriggerTypes.Aim);
            Add("Pre", "check", TriggerTypes.Msn);

            // recon/reconnect
            Add("Recon", "r", TriggerTypes.Aim);
            Add("Recon", "r", TriggerTypes.Msn);
            Add("Recon", "r", TriggerTypes.ircPublic);
            Add("Recon", "r", TriggerTypes.ircPrivate);
            Add("Recon", "recon", TriggerTypes.Aim);
            Add("Recon", "recon", TriggerTypes.Msn);
            Add("Recon", "recon", TriggerTypes.ircPublic);
            Add("Recon", "recon", TriggerTypes.ircPrivate);
            Add("Recon", "reconnect", TriggerTypes.Aim);
            Add("Recon", "reconnect", TriggerTypes.Msn);
            Add("Recon", "reconnect", TriggerTypes.ircPublic);
            Add("Recon", "reconnect", TriggerTypes.ircPrivate);

            // remcheck
            Add("RemCheck", "remcheck", TriggerTypes.Aim);
            Add("RemCheck", "remcheck", TriggerTypes.Msn);

            // stats
            Add("Stats", "stats", TriggerTypes.Aim);
            Add("Stats", "stats", TriggerTypes.Msn);

            // users
            Add("Users", "users", TriggerTypes.Aim);
            Add("Users", "users", TriggerTypes.Msn);
        }

        private void Add(string triggerName, string cmd, TriggerTypes type) {
            Triggers.Add(new TriggerEntry(triggerName, cmd, type));
        }

        /// <summary>
        /// Returns null when no entry matches; a matching entry yields a newly constructed trigger
        /// each time. A null cmd throws here, and the caller's catch turns that into an error
        /// reply.
        /// </summary>
        private WelteVio.triggers.Trigger Get(string cmd, TriggerTypes type) {
            cmd = cmd.ToLower();

            TriggerEntry entry = Find(cmd, type);
            WelteVio.triggers.Trigger trigger = null;

            if (entry != null) trigger = entry.GetTrigger();

            return trigger;
        }

        private TriggerEntry Find(string cmd, TriggerTypes type) {
            foreach (TriggerEntry entry in Triggers) {
                // The comparison is case-insensitive only because both sides are lowercased; cmd
                // already arrives lowered from Get.
                if (entry.command.ToLower() == cmd && entry.triggerType == type) return entry;
            }

            return null;
        }

        /// <summary>
        /// The shorter overloads fill the missing channel and args with null. Triggers that read
        /// args, such as Discon, then throw and take the error path in the full overload.
        /// </summary>
        public bool call(string cmd, string nick, triggers.TriggerTypes type) {
            return call(cmd, nick, null, null, type);
        }

		public bool call(string cmd, string nick, string args, triggers.TriggerTypes type) {
            return call(cmd, nick, null, args, type);
        }

        /// <summary>
        /// Returns false only when no entry matches. A true result means a trigger was found and
        /// run, or that an exception was caught and reported, so a failure returns the same value
        /// as a success.
        /// </summary>
        public bool call(string cmd, string nick, string chan, string args, triggers.TriggerTypes type) {
            // boolean flag indicating success (true) or failure (false) of calling trigger
            bool caller = false;

            try {
                // this is what holds the trigger logic
                WelteVio.triggers.Trigger trigger = null;

                trigger = Get(cmd, type);

                if (trigger != null) {
                    trigger.Execute(nick, chan, args, type);
                    caller = true;
                }
            } catch (System.Exception e) {

                // The full stack trace goes to the log, while the sender gets only a generic
                // reply, sent through the same route as a normal answer.
                Logger.Log("[--TRIGGER CALL--]", "Exception in calling trigger: " + cmd + " : " + e.Message + "\n" + e.StackTrace);
                caller = true;
                managers.messages.Messages.SendMsg(nick, chan, "There was an error in the code for this trigger. My administrator has been notified of the problem.", type);
            }

            return caller;
        }
    }
}
