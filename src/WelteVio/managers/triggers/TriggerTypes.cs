namespace WelteVio.managers.triggers {
	// where a trigger came from, and where its answer goes back to
	public enum TriggerTypes {
		Aim,
		Msn,
		ircPublic,
		ircPrivate
	}
}
