/*
 * Reverses Encrypt with the same key. Input without the "+OK " prefix returns null.
 */
using System;

namespace WelteVio.encryption {
	public class Decrypt {

		private string key;

		
		public Decrypt(string key) {
			this.key = key;
		}// Decrypt()

		public string DecryptString(string encrypted) {
			if(!encrypted.StartsWith("+OK ")) return null;

			string newStr = "";

			for(int loc = 4; loc < encrypted.Length; loc++) {
				// Subtracting 4 lines up key index 0 with the first character after the prefix.
				newStr += (char)(encrypted[loc] ^ key[(loc-4) % key.Length]);
			} // for

			return newStr;

		} // DecryptString()
	} // class
} // namespace
