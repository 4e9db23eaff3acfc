/*
 * Gives callers an open MySQL connection and runs SQL text on it: List returns a query's rows as a
 * DataTable, and sqlExecute runs a statement and returns its affected-row count. Neither closes
 * the connection, so the caller owns it and must dispose it.
 */
using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    /// <summary>
    /// Runs the page's queries on a connection opened from the "MySqlConnection" connection
    /// string in web.config.
    /// </summary>
    public class CDBUtil
    {
        public MySqlConnection EstablishConnection()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["MySqlConnection"].ConnectionString);
            conn.Open();
            return conn;
        }

        public DataTable List(string sql, MySqlConnection conn)
        {
            DataTable rs = new DataTable();
            // Fill leaves an already open connection open, so one connection can serve several
            // List and sqlExecute calls.
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn))
            {
                adapter.Fill(rs);
            }
            return rs;
        }

        public int sqlExecute(string sql, MySqlConnection conn)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, conn))
            {
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
