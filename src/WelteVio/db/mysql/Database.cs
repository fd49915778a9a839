/*
 * Builds a MySqlConnector connection from the user, password, database, host and port in
 * WelteVio.main.config and connects once as a test. If that fails, the connection becomes null and
 * isLive reports false. Every query opens the connection, calls into Queries, and closes it again.
 */
using System;
using System.Collections;
using MySqlConnector;
using WelteVio.db.mysql;

namespace WelteVio.db.mysql {
	public class Database {
		private MySqlConnection _dbConn = null;
		public MySqlConnection DbConn {
			get {
				return _dbConn;
			}
		}
		private Queries q = new Queries();
		
		public Database() {
			_dbConn = new MySqlConnection("user id=" + WelteVio.main.config.mysqlUser +
										";pwd=" + WelteVio.main.config.mysqlPassword +
										";database=" + WelteVio.main.config.mysqlDb +
										";server=" + WelteVio.main.config.mysqlHost +
										";port=" + WelteVio.main.config.mysqlPort);
			try {
				Connect();
				Disconnect();
			} catch (Exception) {
				Disconnect();
				_dbConn = null;
			}
		
		}

		private void Connect() {
			DbConn.Open();
		}

		public void Disconnect() {
			DbConn.Close();
		}

		public bool isLive() {
			return (DbConn != null);
		}

		public ArrayList runQuery(string query) {
			if(!isLive()) return new ArrayList();
			
			Connect();
			ArrayList ret = q.runQuery(DbConn, query);
			Disconnect();
			
			return ret;
		}

		public int runDeleteQuery(string query) {
			return runInsertQuery(query);
		}

		public int runInsertQuery(string query) {
			if(!isLive()) return 0;

			Connect();
			try {
				// The finally block closes the connection even when the statement throws. The
				// method returns the affected-row count, or 0 when the database is not live.
				return q.runInsertQuery(DbConn, query);
			} finally {
				Disconnect();
			}
		}
	}
}
