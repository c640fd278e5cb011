/*
 * Returns every row of the property table through the given CDBUtil and open connection.
 */
using System.Data;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;

namespace ClsService
{
    public class PropertyService
    {
        public DataTable getProperty(CDBUtil db, MySqlConnection conn)
        {
            return db.List("SELECT * FROM property", conn);
        }
    }
}
