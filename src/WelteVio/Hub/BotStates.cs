/*
 * Lists five connection states, from Disconnected through Username and Challenge to Connected.
 */
namespace WelteVio.Hub {
	public enum BotStates {
		Disconnected,
		Connecting,
		Username,
		Challenge,
		Connected
	}
}
