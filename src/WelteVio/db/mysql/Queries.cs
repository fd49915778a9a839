/*
 * Runs SQL against an open MySQL connection and flattens the results into lists of string rows.
 */
using System.Data;
using System.Collections;
using MySqlConnector;
using WelteVio;
using WelteVio.db.mysql;

namespace WelteVio.db.mysql {
	public class Queries {
		public ArrayList runQuery(MySqlConnection DbConn, string query) {
			MySqlCommand DbCommand = new MySqlCommand(query, DbConn);
			MySqlDataReader DbReader;
			try {
				DbReader = DbCommand.ExecuteReader();
			} catch (MySqlException ex) {
				Logger.Log("[--EXCEPTION--]", "mysql.runQuery() exception on executing reader: " + ex.Message);
				return null;
			}
			if(!DbReader.HasRows) return new ArrayList();
			ArrayList outList = new ArrayList();
			ArrayList row;
			int results = 0;
			
			while(DbReader.Read()) {
				row = new ArrayList();
				for(int i = 0; i < DbReader.FieldCount; i++) {
					row.Add(DbReader.GetValue(i).ToString());
				}
				outList.Add(row);
				results++;
			}
			
			DbReader.Close();
			DbReader = null;
			
			return outList;
		}

		public int runInsertQuery(MySqlConnection conn, string query) {
			MySqlCommand DbCommand = new MySqlCommand(query, conn);
			int ret = DbCommand.ExecuteNonQuery();
			DbCommand.Dispose();
			
			return ret;
		}
	}
}
