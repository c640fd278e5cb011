using System.Configuration;
using System.Data;
using MySql.Data.MySqlClient;

namespace POSMySQL.POSControl
{
    public class CDBUtil
    {
        // Opens a connection with the "POS" connection string of Web.config.
        public MySqlConnection EstablishConnection()
        {
            MySqlConnection conn = new MySqlConnection(ConfigurationManager.ConnectionStrings["POS"].ConnectionString);
            conn.Open();
            return conn;
        }

        public DataTable List(string sql, MySqlConnection conn)
        {
            DataTable rs = new DataTable();
            new MySqlDataAdapter(sql, conn).Fill(rs);
            return rs;
        }

        // Runs a batch of one or more statements.
        public void sqlExecute(string sql, MySqlConnection conn)
        {
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }
    }
}
