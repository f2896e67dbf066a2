/*
 * Exercises MySqlClass against a live people table that the constructor rebuilds before every
 * test, with ids 1 to 5 and names p1 to p5. Each test checks a helper's normal result and its
 * behaviour on bad input. Three of them also call ThreeTimesEach with the two-connection pool, so
 * a helper that leaves its connection open after an error shows up as a timeout.
 */
using System;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace mama.Tests
{
    /// <summary>
    /// Runs against the MariaDB server that test.sh starts; its connection string comes in MAMA_TEST_CONNSTR.
    /// </summary>
    public class MySqlClassTests
    {
        static readonly string Conn = Environment.GetEnvironmentVariable("MAMA_TEST_CONNSTR");
        /// <summary>
        /// Three failing calls that each kept a connection would exhaust this pool, and the
        /// two-second timeout makes the next call fail quickly instead of waiting.
        /// </summary>
        static readonly string SmallPool = Conn + ";Maximum Pool Size=2;Connection Timeout=2";
        const string AllPeople = "SELECT id, name FROM people ORDER BY id";
        const string Missing = "SELECT * FROM no_such_table";

        public MySqlClassTests()
        {
            // Dropping first lets each test start from the same five rows, whatever an earlier
            // test deleted.
            MySqlClass.Run_SQL("DROP TABLE IF EXISTS people", Conn);
            MySqlClass.Run_SQL("CREATE TABLE people (id INT PRIMARY KEY, name VARCHAR(20))", Conn);
            // One open connection serves all five inserts and is closed once afterwards.
            MySqlConnection conn = MySqlClass.Open_Conn(Conn);
            for (int id = 1; id <= 5; id++)
            {
                MySqlCommand cmd = MySqlClass.Create_Cmd("INSERT INTO people (id, name) VALUES (@id, @name)", conn);
                cmd.Parameters.AddWithValue("@id", id);
                cmd.Parameters.AddWithValue("@name", "p" + id);
                cmd.ExecuteNonQuery();
            }
            MySqlClass.Close_Conn(conn);
        }

        /// <summary>
        /// Runs a job's failing call, then its working call, three times each on a pool of two connections:
        /// a connection that the job leaves open makes a later call time out.
        /// </summary>
        static void ThreeTimesEach(Action fails, Action works)
        {
            // ThrowsAny also accepts derived exception types, so the check does not depend on
            // which exception each helper lets escape.
            for (int i = 0; i < 3; i++) Assert.ThrowsAny<Exception>(fails);
            // These only pass if every failing call above released its connection.
            for (int i = 0; i < 3; i++) works();
        }

        [Fact]
        public void Helpers_RunParameterisedCommandAndClose()
        {
            MySqlConnection conn = MySqlClass.Open_Conn(Conn);
            MySqlCommand cmd = MySqlClass.Create_Cmd("SELECT name FROM people WHERE id = @id", conn);
            cmd.Parameters.AddWithValue("@id", 3);
            Assert.Equal("p3", cmd.ExecuteScalar());
            MySqlClass.Close_Conn(conn);
            Assert.Equal(ConnectionState.Closed, conn.State);
            // Passing null must not throw; the call itself is the check.
            MySqlClass.Close_Conn(null);
        }

        [Fact]
        public void Run_SQL_ReturnsRowsAffected_OrZeroWhenRejected()
        {
            // Ids 4 and 5 match, so 2 is returned and 3 rows remain for the count below.
            Assert.Equal(2, MySqlClass.Run_SQL("DELETE FROM people WHERE id > 3", Conn));
            Assert.Equal(3, MySqlClass.Get_DataTable(AllPeople, Conn, "people").Rows.Count);
            // A rejected statement gives 0 rather than an exception.
            Assert.Equal(0, MySqlClass.Run_SQL("DELETE FROM no_such_table", Conn));
        }

        [Fact]
        public void Get_Reader_ReadsFieldOfFirstRow()
        {
            Assert.Equal("p1", MySqlClass.Get_Reader(AllPeople, Conn, "name"));
            // With no matching row the helper returns an empty string, not null.
            Assert.Equal("", MySqlClass.Get_Reader("SELECT name FROM people WHERE id > 5", Conn, "name"));
            // The message carries the query text, not the missing field name.
            Exception e = Assert.Throws<Exception>(() => MySqlClass.Get_Reader(AllPeople, Conn, "no_such_field"));
            Assert.Equal(AllPeople, e.Message);
            ThreeTimesEach(() => MySqlClass.Get_Reader(AllPeople, SmallPool, "no_such_field"),
                () => Assert.Equal("p1", MySqlClass.Get_Reader(AllPeople, SmallPool, "name")));
        }

        [Fact]
        public void Get_DataTable_FillsNamedTable()
        {
            DataTable table = MySqlClass.Get_DataTable(AllPeople, Conn, "people");
            Assert.Equal("people", table.TableName);
            Assert.Equal(new[] { "p1", "p2", "p3", "p4", "p5" }, table.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            ThreeTimesEach(() => MySqlClass.Get_DataTable(Missing, SmallPool, "people"),
                () => Assert.Equal(5, MySqlClass.Get_DataTable(AllPeople, SmallPool, "people").Rows.Count));
        }

        [Fact]
        public void Get_DataSet_FillsWholeNamedAndPage()
        {
            DataSet ds = new DataSet();
            // The caller's DataSet is filled and returned, not a copy.
            Assert.Same(ds, MySqlClass.Get_DataSet(AllPeople, Conn, ds));
            Assert.Equal(5, ds.Tables[0].Rows.Count);

            MySqlClass.Get_DataSet(AllPeople, Conn, ds, "named");
            Assert.Equal(5, ds.Tables["named"].Rows.Count);

            // Start 1 and count 3 skip the first row and keep three, giving ids 2, 3 and 4, so the
            // start is zero-based.
            MySqlClass.Get_DataSet(AllPeople, Conn, ds, 1, 3, "page");
            DataTable page = ds.Tables["page"];
            Assert.Equal(new[] { 2, 3, 4 }, page.Rows.Cast<DataRow>().Select(r => (int)r["id"]));
            ThreeTimesEach(() => MySqlClass.Get_DataSet(Missing, SmallPool, ds), () => MySqlClass.Get_DataSet(AllPeople, SmallPool, ds));
            ThreeTimesEach(() => MySqlClass.Get_DataSet(Missing, SmallPool, ds, "named"),
                () => MySqlClass.Get_DataSet(AllPeople, SmallPool, ds, "named"));
            ThreeTimesEach(() => MySqlClass.Get_DataSet(Missing, SmallPool, ds, 1, 3, "page"),
                () => MySqlClass.Get_DataSet(AllPeople, SmallPool, ds, 1, 3, "page"));
        }
    }
}
