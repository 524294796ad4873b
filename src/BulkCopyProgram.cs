/*
 * Copies rows between SQL Server tables with SqlBulkCopy: Main first recreates newjobs and streams
 * the jobs table into it, then streams orders into order_history under renamed columns. In each
 * copy, an open SqlDataReader holds one connection while the bulk writer uses a second connection.
 */
namespace BulkInsert
{
    using System;
    using System.Data.SqlClient;
    
    class BulkCopyProgram
    {
		  [STAThread]
        static void Main(string[] args)
		  {
			   Bulk1();   
			   Bulk2();
		  }
		  static private void Bulk1()
		  {
            string cstring = GetConnectStringFromConfigFile();

            SqlConnection conn = new SqlConnection(cstring);

            // create fake user table: newjobs
            SqlCommand create_table = new SqlCommand(@"drop table if exists newjobs; create table newjobs(
					job_id smallint primary key,
					job_desc varchar(30),
					min_lvl tinyint,
					max_lvl tinyint)", conn);
				SqlCommand select1 = new SqlCommand("select * from jobs",conn);
				conn.Open();
				// Runs before the reader opens, because the connection can't run another command
				// while a reader is open on it, and newjobs must exist before WriteToServer.
				create_table.ExecuteNonQuery();
				SqlDataReader reader = select1.ExecuteReader();
            cstring = GetConnectStringFromConfigFile();
            // Given a string, SqlBulkCopy opens its own connection, so writing doesn't compete
            // with the reader that holds conn.
            SqlBulkCopy bc = new SqlBulkCopy(cstring);
            bc.DestinationTableName = "newjobs";
            bc.WriteToServer(reader);
       }


        static private void Bulk2()
        {
            string cstring = GetConnectStringFromConfigFile("src");

            SqlConnection conn = new SqlConnection(cstring);
            conn.Open();

            SqlCommand cmd = new SqlCommand("select * from orders", conn);
            System.Data.IDataReader reader = cmd.ExecuteReader();

            cstring = GetConnectStringFromConfigFile("dest");
            SqlConnection newconn = new SqlConnection(cstring);
            newconn.Open();
			   
            SqlBulkCopy bc = new SqlBulkCopy(newconn);
            bc.DestinationTableName = "order_history";
            // Once any mapping is added, only mapped columns are copied, so orders columns not
            // named here are left out.
            bc.ColumnMappings.Add("orderid", "order_hist_id");
            bc.ColumnMappings.Add("description", "order_hist_desc");
            bc.ColumnMappings.Add("date", "order_hist_date");
            bc.WriteToServer(reader);
            newconn.Dispose();
            reader.Close();
            cmd.Dispose();
            conn.Dispose();
        }

        static private string GetConnectStringFromConfigFile()
        {
            return "server=.;integrated security=sspi;database=pubs";
        }

        static private string GetConnectStringFromConfigFile(string direction)
        {
            return "server=.;integrated security=sspi;database=pubs";
        }
    }
}
