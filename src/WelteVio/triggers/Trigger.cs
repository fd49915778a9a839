/*
 * Common contract each bot command implements, called with sender, channel, arguments.
 */
namespace WelteVio.triggers {
	public interface Trigger {
		void Execute(string nick, string chan, string args, WelteVio.managers.triggers.TriggerTypes type);
	}
}
