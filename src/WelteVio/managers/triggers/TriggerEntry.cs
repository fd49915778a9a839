/*
 * Holds one registration: the trigger class name, its command word and its source type. GetTrigger
 * builds a new instance by that class name through MasterTriggerManager on every call.
 */
using System;

namespace WelteVio.managers.triggers {
    public class TriggerEntry {
        private string Name;
        private string Cmd;
        private TriggerTypes Type;

        public string command {
            get { return Cmd; }
        }

        public TriggerTypes triggerType {
            get { return Type; }
        }

        public TriggerEntry(string name, string cmd, TriggerTypes type) {
            Name = name;
            Cmd = cmd;
            Type = type;
        }

        public WelteVio.triggers.Trigger GetTrigger() {
            return MasterTriggerManager.Get(Name);
        }
    }
}
