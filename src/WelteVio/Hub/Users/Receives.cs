namespace WelteVio.Hub.Users {
	// what a hub bot is sent, as bit flags (see User.CanReceive)
	public enum Receives {
		/// <summary>
		/// Powers of two so flags can be combined, e.g. 9 = Addpre and Nuke.
		/// </summary>
		Addpre = 1,
		Sitepre = 2,
		Delpre = 4,
		Nuke = 8,
		MP3 = 16
	}
}
