/*
 * Holds the in-memory list of User objects and the relative directory that stores one file per
 * account. loadUsers builds a User from every file found there, saveUsers writes each one back,
 * and addUser both lists and saves a new user. Name lookups use exact, case-sensitive comparison.
 */
using System.IO;
using System.Collections;

namespace WelteVio.Hub.Users {
	public class Users {
		private static string userDir = "users/";
		private ArrayList userList = new ArrayList();

		public static string UserDir {
			get {
				return userDir;
			}
		}
		private void checkUsrDir() {
			if(!Directory.Exists(userDir))
				Directory.CreateDirectory(userDir);
		}

		public bool userExists(string usr) {
			checkUsrDir();
			
			if(File.Exists(userDir + usr))
				return true;
				
			return false;
		}
		
		public bool isLoaded(string usr) {
			// True only when the user has both a file on disk and an entry in the list.
			if(!userExists(usr)) return false;
			foreach(User curUsr in userList)
				if(curUsr.Name == usr)
					return true;
			return false;
		}

		public void loadUsers() {
			checkUsrDir();
			foreach(string file in Directory.GetFiles(userDir))
				userList.Add(new User(file)); // GetFiles gives the folder with each name
		} // loadUsers()

		public void saveUsers() {
			checkUsrDir();
			foreach(User user in userList)
				user.Save();
		} // saveUsers

		public void addUser(User user) {
			userList.Add(user);
			user.Save();
		} // addUser

		public User getUser(string username) {
			foreach(User user in userList)
				if(user.Name == username) return user;
			return null;
		}
	}
}
