/*
 * Creates a trigger by reflection. It looks up the class WelteVio.triggers plus the given name and
 * calls its parameterless constructor, returning null for an unknown name and a new instance on
 * each call.
 */
using System;

namespace WelteVio.managers.triggers {
    public class MasterTriggerManager {
        public static WelteVio.triggers.Trigger Get(string cmdName) {
            Type triggerType = Type.GetType("WelteVio.triggers." + cmdName);

            if (triggerType == null) return null;

            return (WelteVio.triggers.Trigger)triggerType.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });
        }
    }
}
