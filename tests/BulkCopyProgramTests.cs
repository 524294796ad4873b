/*
 * Builds a fresh SQLite pubs.db in a new temporary working folder, with jobs, orders and an empty
 * order_history table, then runs the ADONetSqlBulkCopy assembly's entry point twice and reads the
 * copied rows back through its own connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Xunit;

public class BulkCopyProgramTests
{
    [Fact]
    public void MainCopiesJobsIntoNewjobsAndOrdersIntoOrderHistory()
    {
        // The stub opens <database>.db relative to the working folder in ReadWrite mode, so this
        // file must exist before Main runs.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        using var db = new SqliteConnection("Data Source=pubs.db");
        db.Open();
        new SqliteCommand(@"create table jobs(job_id smallint, job_desc varchar(50), min_lvl tinyint, max_lvl tinyint);
            insert into jobs values (1, 'New Hire', 10, 10), (2, 'Editor', 200, 250);
            create table orders(description text, date text, orderid int);
            insert into orders values ('first', '2026-01-02', 7), ('second', null, 8);
            create table order_history(order_hist_id int, order_hist_desc text, order_hist_date text);", db).ExecuteNonQuery();

        Assembly.Load("ADONetSqlBulkCopy").EntryPoint.Invoke(null, new object[] { Array.Empty<string>() });

        Assert.Equal(new[] { "1|New Hire|10|10", "2|Editor|200|250" }, Rows(db, "select * from newjobs order by job_id"));
        Assert.Equal(new[] { "7|first|2026-01-02", "8|second|" }, Rows(db, "select * from order_history order by order_hist_id"));

        // A second run must still leave exactly two rows in newjobs, not four.
        Assembly.Load("ADONetSqlBulkCopy").EntryPoint.Invoke(null, new object[] { Array.Empty<string>() });
        Assert.Equal(2, Rows(db, "select * from newjobs").Count);
    }

    static List<string> Rows(SqliteConnection db, string sql)
    {
        var rows = new List<string>();
        using var reader = new SqliteCommand(sql, db).ExecuteReader();
        while (reader.Read())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            // GetValues gives DBNull for a null column, which joins as an empty field, so order 8
            // reads "8|second|".
            rows.Add(string.Join("|", values));
        }
        return rows;
    }
}
