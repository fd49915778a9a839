/*
 * Tells the two kinds of hub bot apart: Eggdrop and Custom.
 */
namespace WelteVio.Hub {
	public enum BotTypes {
		Eggdrop,
		Custom
	}
}
