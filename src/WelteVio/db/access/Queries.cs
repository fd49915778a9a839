/*
 * Runs SQL on an OLE DB connection that is already open. runQuery returns each row as an ArrayList
 * of its column values converted to strings, or an empty list when there are no rows.
 * runInsertQuery executes a statement that returns no rows.
 */
using System.Data;
using System.Data.OleDb;
using System.Collections;
namespace WelteVio.db.access {
	public class Queries {
		public ArrayList runQuery(OleDbConnection conn, string query) {
			OleDbCommand DbCommand = new OleDbCommand(query, conn);
			OleDbDataReader DbReader = DbCommand.ExecuteReader();
			if(!DbReader.HasRows) return new ArrayList();
			ArrayList outList = new ArrayList();
			ArrayList row;
			int results = 0;

			while(DbReader.Read()) {
				row = new ArrayList();
				for(int i = 0; i < DbReader.FieldCount; i++) {
					// DBNull values become empty strings through ToString.
					row.Add(DbReader.GetValue(i).ToString());
				}
				outList.Add(row);
				results++;
			}
			
			DbReader.Close();
			DbReader = null;
			
			DbCommand.Dispose();
			
			return outList;
		}

		public void runInsertQuery(OleDbConnection conn, string query) {
			OleDbCommand DbCommand = new OleDbCommand(query, conn);
			DbCommand.ExecuteNonQuery();
			DbCommand.Dispose();
		}
	} // class
} // namespace
