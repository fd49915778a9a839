/*
 * Reads the whole file named "key" from the working directory and gives the same text to one
 * Encrypt and one Decrypt, so messages round-trip. Any trailing newline in the file becomes part
 * of the key.
 */
using System.IO;

namespace WelteVio.encryption {
public class Encryption {

	public Encrypt Enc;
	public Decrypt Dec;
	
	protected string msgKey = "";

	public Encryption() {
		StreamReader keyFile = new StreamReader(new FileStream("key", FileMode.Open, FileAccess.Read));
		msgKey = keyFile.ReadToEnd();
		keyFile.Close();

		Enc = new Encrypt(msgKey);
		Dec = new Decrypt(msgKey);
	} // Encryption()
} // class
} // namespace
