/*
 * Wraps an OLE DB connection whose string is the configured prefix plus the database name. The
 * constructor opens the connection once as a test and sets it to null if that fails; after that,
 * queries return empty lists and inserts do nothing. Each query opens the connection, makes one
 * call into Queries, and closes it again.
 */
using System;
using System.Data.OleDb;
using System.Collections;
namespace WelteVio.db.access {
	public class Database {
		private OleDbConnection DbConn;
		private string dbName;
		private Queries q = new Queries();
		
		public Database(string db) {
			dbName = db;

			DbConn = new OleDbConnection(WelteVio.main.config.accessConnectionString + dbName);
			try {
				Open();
				Close();
			} catch (Exception) {
				Close();
				DbConn = null;
			}

		}

		private void Open() {
			DbConn.Open();
		}

		public void Close() {
			DbConn.Close();
		}

		public bool isLive() {
			return (DbConn != null);
		}

		public ArrayList runQuery(string query) {
			if(!isLive()) return new ArrayList();
			
			Open();
			ArrayList ret = q.runQuery(DbConn, query);
			Close();
			
			return ret;
		}

		public void runDeleteQuery(string query) {
			runInsertQuery(query);
		}

		public void runInsertQuery(string query) {
			if(!isLive()) return;

			Open();
			q.runInsertQuery(DbConn, query);
			Close();
		}
	}
}
