using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using MySql.Data.MySqlClient;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The MySQL and ODBC actions against a private MariaDB server (ODBC through odbc-mariadb and a
    /// DSN in a temporary odbc.ini), and the MS SQL action up to its connection (no SQL Server here).
    /// Each action runs as the pipeline runs it: the email in EmailProcessor.email_being_processed,
    /// then Action.Run.
    /// </summary>
    public class SqlActionTests : IClassFixture<MariaDbServer>
    {
        const string INSERT_WITH_PARAMETERS = "INSERT INTO orders(email_uid, customer, total, note, attachment) VALUES('[[" + Email.UID_FIELD + "]]', [[sqlp]][[$customer]], [[sqlp]][[$total]], [[blob]][[$note]], [[fn]][[$file]])";

        readonly MariaDbServer mariadb;
        readonly string database;
        readonly string folder;

        public SqlActionTests(MariaDbServer mariadb)
        {
            TestEnvironment.EnsureInitialized();
            this.mariadb = mariadb;
            database = "ep" + Guid.NewGuid().ToString("N").Substring(0, 8);
            folder = TestEnvironment.NewFolder("sql");
            mariadb.Execute("CREATE DATABASE " + database);
            mariadb.Execute("CREATE TABLE orders(id INT AUTO_INCREMENT PRIMARY KEY, email_uid VARCHAR(100), customer VARCHAR(100), total DECIMAL(10,2), note TEXT, attachment LONGBLOB)", database);
        }

        Email NewEmail(string uid, string customer, string total)
        {
            Email email = new Email();
            email.fields.SetValue(Email.UID_FIELD, uid);
            email.fields.SetValue("$customer", customer);
            email.fields.SetValue("$total", total);
            email.fields.SetValue("$note", "note of " + uid);
            string file = Path.Combine(folder, uid + ".bin");
            File.WriteAllBytes(file, new byte[] { 0, 1, 2, 0x27, 0x5c, 0xff, (byte)uid.Length });
            email.fields.SetValue("$file", file);
            return email;
        }

        // Runs the action on the email as the pipeline does and returns the output it printed, as text.
        static string Run(EmailParserBackendApi.Model.Actions.Action action, Email email)
        {
            ulong last_output = OutputHandler.GetLastKnownOutputId();
            EmailProcessor.email_being_processed = email;
            try
            {
                action.Run();
            }
            finally
            {
                EmailProcessor.email_being_processed = null;
            }
            return System.Net.WebUtility.HtmlDecode(string.Join("\n", OutputHandler.GetOutput(last_output).Select(x => x.Item2)));
        }

        List<object[]> Rows(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (MySqlConnection connection = new MySqlConnection(mariadb.ConnectionString(database)))
            {
                connection.Open();
                using (MySqlCommand command = new MySqlCommand(sql, connection))
                using (MySqlDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        ActionMySQL NewMySqlAction(string sql)
        {
            return new ActionMySQL { server_address = "127.0.0.1", server_port = mariadb.port, use_default_port = false, user_name = "root", database_name = database, sql_sentence = sql };
        }

        [Fact]
        public void MySqlInsertsEachEmailWithParametersAndASelectBecomesFields()
        {
            ActionMySQL insert = NewMySqlAction(INSERT_WITH_PARAMETERS);
            Email first = NewEmail("uid-1", "O'Brien \\ Sons", "12.50");
            Email second = NewEmail("uid-22", "Ann", "7");
            Run(insert, first);
            Run(insert, second);
            Assert.Equal("1", first.fields.GetValue("affected_rows"));
            Assert.Equal("1", second.fields.GetValue("affected_rows"));

            List<object[]> rows = Rows("SELECT email_uid, customer, total, note, attachment FROM orders ORDER BY id");
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "uid-1", "O'Brien \\ Sons", 12.50m, "note of uid-1" }, rows[0].Take(4).ToArray());
            Assert.Equal(File.ReadAllBytes(first.fields.GetValue("$file")), (byte[])rows[0][4]);
            Assert.Equal(new object[] { "uid-22", "Ann", 7.00m, "note of uid-22" }, rows[1].Take(4).ToArray());
            Assert.Equal(File.ReadAllBytes(second.fields.GetValue("$file")), (byte[])rows[1][4]);

            // Every row of a SELECT adds one value to the field named after each column.
            Email third = NewEmail("uid-3", "", "5");
            Run(NewMySqlAction("SELECT customer, total FROM orders WHERE total > [[sqlp]][[$total]] ORDER BY id"), third);
            Assert.Equal(new List<string> { "O'Brien \\ Sons", "Ann" }, third.fields.GetValues("customer"));
            Assert.Equal(new List<string> { "12.50", "7.00" }, third.fields.GetValues("total"));

            Email fourth = NewEmail("uid-4", "", "100");
            string output = Run(NewMySqlAction("SELECT customer FROM orders WHERE total > [[sqlp]][[$total]]"), fourth);
            Assert.Contains("Query did not get any rows", output);
            Assert.False(fourth.fields.ContainsFieldName("customer"));
        }

        [Fact]
        public void MySqlReportsAWrongDatabaseOrAMissingFileAndWritesNothing()
        {
            ActionMySQL wrong_database = NewMySqlAction(INSERT_WITH_PARAMETERS);
            wrong_database.database_name = database + "_missing";
            Email email = NewEmail("uid-1", "Ann", "1");
            string output = Run(wrong_database, email);
            Assert.Contains("Unknown database '" + database + "_missing'", output);
            Assert.False(email.fields.ContainsFieldName("affected_rows"));

            email.fields.SetValue("$file", Path.Combine(folder, "missing.bin"));
            output = Run(NewMySqlAction(INSERT_WITH_PARAMETERS), email);
            Assert.Contains("Error: Could not find file", output);
            Assert.False(email.fields.ContainsFieldName("affected_rows"));
            Assert.Empty(Rows("SELECT id FROM orders"));
        }

        [Fact]
        public void MsSqlBuildsItsCommandWithParametersBeforeConnecting()
        {
            ActionMsSQL action = new ActionMsSQL { connection_string = "Server=127.0.0.1;Database=[[$customer]]", sql_sentence = INSERT_WITH_PARAMETERS };
            Email email = NewEmail("uid-1", "O'Brien", "12.50");
            EmailProcessor.email_being_processed = email;
            try
            {
                using (SqlConnection connection = new SqlConnection())
                using (SqlCommand command = action.BuildCommand(connection))
                {
                    Assert.Same(connection, command.Connection);
                    // Files first, then blobs, then parameters; plain placeholders are replaced.
                    Assert.Equal("INSERT INTO orders(email_uid, customer, total, note, attachment) VALUES('uid-1', @sqlp2, @sqlp3, @sqlp1, @sqlp0)", command.CommandText);
                    Assert.Equal(new[] { "@sqlp0", "@sqlp1", "@sqlp2", "@sqlp3" }, command.Parameters.Cast<SqlParameter>().Select(p => p.ParameterName).ToArray());
                    Assert.Equal(File.ReadAllBytes(email.fields.GetValue("$file")), (byte[])command.Parameters["@sqlp0"].Value);
                    Assert.Equal(SqlDbType.VarBinary, command.Parameters["@sqlp0"].SqlDbType);
                    Assert.Equal("note of uid-1", command.Parameters["@sqlp1"].Value);
                    Assert.Equal("O'Brien", command.Parameters["@sqlp2"].Value);
                    Assert.Equal("12.50", command.Parameters["@sqlp3"].Value);
                }
            }
            finally
            {
                EmailProcessor.email_being_processed = null;
            }

            // Without a connection string nothing is tried; a server that does not answer is
            // reported, and the email gets no affected_rows.
            string output = Run(new ActionMsSQL { connection_string = "[[$unknown]]", sql_sentence = INSERT_WITH_PARAMETERS }, email);
            Assert.Contains("Must supply a connection string", output);
            output = Run(new ActionMsSQL { connection_string = "Server=127.0.0.1," + FreePort() + ";Connect Timeout=2", sql_sentence = INSERT_WITH_PARAMETERS }, email);
            Assert.Contains("Attempting to connect to SQL Server", output);
            Assert.Contains("Error: ", output);
            Assert.False(email.fields.ContainsFieldName("affected_rows"));
        }

        static int FreePort()
        {
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // A DSN of odbc-mariadb for this test's database, in an odbc.ini that unixODBC reads
        // through ODBCINI.
        string DefineOdbcDsn()
        {
            string driver = Directory.GetDirectories("/usr/lib").Select(d => Path.Combine(d, "odbc", "libmaodbc.so")).First(File.Exists);
            string dsn = "ep_" + database;
            string odbc_ini = Path.Combine(folder, "odbc.ini");
            File.WriteAllText(odbc_ini, "[" + dsn + "]\nDriver=" + driver + "\nServer=127.0.0.1\nPort=" + mariadb.port + "\nUser=root\nPassword=\nDatabase=" + database + "\n");
            Environment.SetEnvironmentVariable("ODBCINI", odbc_ini);
            return dsn;
        }

        [Fact]
        public void OdbcInsertsQuotedValuesThroughADsnAndASelectBecomesFields()
        {
            string dsn = DefineOdbcDsn();
            ActionODBC insert = new ActionODBC { odbc_dsn = dsn, sql_statement = "INSERT INTO orders(email_uid, customer, total) VALUES('[[" + Email.UID_FIELD + "]]', '[[$customer]]', '[[$total]]')" };
            string output = Run(insert, NewEmail("uid-1", "O'Brien", "12.50"));
            Assert.Contains("OK, affected records in server", output);
            Run(insert, NewEmail("uid-2", "Ann [[sqlp]]", "7"));
            List<object[]> rows = Rows("SELECT email_uid, customer, total FROM orders ORDER BY id");
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "uid-1", "O'Brien", 12.50m }, rows[0]);
            // Single quotes are doubled; placeholder markers in a value are defused.
            Assert.Equal(new object[] { "uid-2", "Ann Replace_parameter_", 7.00m }, rows[1]);

            Email email = NewEmail("uid-3", "", "1");
            Run(new ActionODBC { odbc_dsn = dsn, sql_statement = "SELECT customer, total FROM orders WHERE total > [[$total]] ORDER BY id" }, email);
            Assert.Equal(new List<string> { "O'Brien", "Ann Replace_parameter_" }, email.fields.GetValues("customer"));
            Assert.Equal(new List<string> { "12.50", "7.00" }, email.fields.GetValues("total"));
        }

        [Fact]
        public void OdbcReportsAMissingOrUnknownDsn()
        {
            DefineOdbcDsn();
            Email email = NewEmail("uid-1", "Ann", "1");
            string output = Run(new ActionODBC { odbc_dsn = "", sql_statement = "SELECT 1" }, email);
            Assert.Contains("Error: Must supply an ODBC DSN", output);
            output = Run(new ActionODBC { odbc_dsn = "ep_no_such_dsn", sql_statement = "SELECT 1" }, email);
            Assert.Contains("Data source name not found", output);
        }
    }
}
