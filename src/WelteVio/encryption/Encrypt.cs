/*
 * Prepends "+OK " and XORs each character with the key character at the same index modulo the key
 * length, cycling through the key.
 */
namespace WelteVio.encryption {
	public class Encrypt {

		private string key;

		
		public Encrypt(string key) {
			this.key = key;
		}// Encrypt()

		public string EncryptString(string str) {
			string newStr = "+OK ";

			for(int loc = 0; loc < str.Length; loc++) {
				newStr += (char)(str[loc] ^ key[loc % key.Length]);
			} // for

			return newStr;

		} // EncryptString()
	} // class
} // namespace
