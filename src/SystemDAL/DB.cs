/*
 * Wraps ADO.NET calls to SQL Server in static methods that each take the server name, open a
 * connection through Connection, and run a text command or a stored procedure. Methods that return
 * a SqlDataReader leave the connection open and tie it to the reader through
 * CommandBehavior.CloseConnection, so the caller must close or dispose the reader; the others
 * close their connection before returning. The table overloads first turn a List<T> into a
 * DataTable with ToDataTable and pass it as a structured parameter. Retry loops have no limit, so
 * a server that keeps timing out keeps the caller waiting.
 */
using System;
using RalriTro.Classes;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;

namespace SystemDAL
{
    /// <summary>
    /// Static helpers for SQL Server access. Most methods retry the whole operation when a
    /// SqlException with Number -2 (client timeout) is raised; any other SqlException is thrown to
    /// the caller.
    /// </summary>
    static class DB
    {


        /// <summary>
        /// Runs a command and returns one integer read from its results. The reader opens with
        /// CloseConnection inside the using block, so the connection is released on success and on
        /// error. On a timeout the whole command runs again on a new connection, and count keeps
        /// any value an earlier try had set.
        /// </summary>
        public static int AggregateCommand(string Sql_Command, CommandType Type, string Server)
        {
            int count = 0;

            while (true)
            {
                try
                {
                    using (SqlConnection Conn = Connection(Server))
                    {
                        // The value goes through ToString before Convert.ToInt32. A column holding
                        // 12 gives 12, but a decimal such as 3.5 throws FormatException, which is
                        // not a SqlException and is not retried.
                        SqlDataReader dr = new SqlCommand(Sql_Command, Conn) { CommandType = Type }.ExecuteReader(CommandBehavior.CloseConnection);
                        while (dr.Read())
                        {
                            // Each row overwrites count, so the result is the first column of the
                            // last row read, or 0 when no rows come back or that column is NULL.
                            count = dr.IsDBNull(0) ? 0 : Convert.ToInt32(dr[0].ToString());
                        }
                    }
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                    throw;
                }
                break;
            }
            return count;
        }
        /// <summary>
        /// Builds the connection string from the Database, user and password app settings and opens
        /// it. A SqlException from opening goes round the loop again, so an unreachable server keeps
        /// this call retrying instead of throwing; any other failure, such as a missing setting, is
        /// thrown.
        /// </summary>
        private static SqlConnection Connection(string Server)
        {
            SqlConnection Conn = null;
            while (true)
            {
                try
                {
                    try
                    {
                        // Connection Timeout is counted in seconds, so each open attempt may wait
                        // up to 50000 seconds. MultipleActiveResultSets lets more than one reader
                        // stay open on the same connection.
                        string Conn_Str = "Data Source=" + Server + (";Initial Catalog=" + ConfigurationSettings.AppSettings["Database"].ToString()) + ";Persist Security Info=True;user id=" + ConfigurationSettings.AppSettings["user"].ToString() + ";password=" + ConfigurationSettings.AppSettings["password"].ToString()
+ ";Connection Timeout=50000;MultipleActiveResultSets=true";
                        Conn = new SqlConnection(Conn_Str);
                        Conn.Open();
                    }
                    catch (SqlException)
                    {
                        continue;
                    }
                }
                catch (SqlException)
                {
                    continue;
                }
                break;
            }
            // The connection comes back already open. The caller owns it and must dispose it or
            // hand it to a reader opened with CloseConnection.
            return Conn;
        }
        /// <summary>
        /// Runs a statement that returns no rows and ignores the affected-row count. After a
        /// timeout the same statement is sent again from the start on a fresh connection.
        /// </summary>
        public static void InsertRecord(string Sql_Command, CommandType Type, string Server)
        {

            while (true)
            {
                try
                {
                    using (SqlConnection Conn = Connection(Server))
                    {
                        new SqlCommand(Sql_Command, Conn) { CommandType = Type }.ExecuteNonQuery();

                        Conn.Close();
                    }
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                    throw;
                }
                break;
            }
            return;
        }
        /// <summary>
        /// Only opening the connection and building the command sit inside the retry loop.
        /// ExecuteReader runs after the loop, so a timeout while executing reaches the caller
        /// instead of being retried. On success, closing the returned reader closes the connection.
        /// </summary>
        public static SqlDataReader ReaderCommand(string Sql_Command, CommandType Type, string Server)
        {
            SqlCommand Command = new SqlCommand();
            while (true)
            {
                try
                {
                    SqlConnection Conn = Connection(Server);
                    Command = new SqlCommand(Sql_Command, Conn) { CommandType = Type };
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                }
                break;
            }

            try
            {
                return Command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // When ExecuteReader fails there is no reader to close the connection, so it is
                // disposed here before the exception is rethrown.
                Command.Connection.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Parameters must hold only SqlParameter objects, or the foreach cast throws
        /// InvalidCastException. Each try adds copies of the SqlParameter instances, since a parameter
        /// belongs to one command only.
        /// </summary>
        public static void Run_NonqueryProcedure(string ProcedureName, ArrayList Parameters, string Server)
        {
            while (true)
            {
                try
                {
                    using (SqlConnection Conn = Connection(Server))
                    {
                        SqlCommand Command = Conn.CreateCommand();
                        Command.CommandType = CommandType.StoredProcedure;
                        Command.CommandText = ProcedureName;
                        // CommandTimeout is in seconds, so the procedure may run up to 500 seconds
                        // before a -2 timeout starts another full try.
                        Command.CommandTimeout = 500;
                        foreach (SqlParameter param in Parameters)
                        {
                            Command.Parameters.Add(((ICloneable)param).Clone());
                        }
                        Command.ExecuteNonQuery();
                        Conn.Close();
                    }
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                    throw;
                }
                break;
            }
            return;
        }
        /// <summary>
        /// Sends Data as one table-valued parameter named TableParameter to a procedure that
        /// returns nothing. SQL Server matches DataTable columns to the table type by position, so
        /// the property order of T must follow the column order of that type.
        /// </summary>
        public static void Run_ProcedureWithTable<T>(string ProcedureName, string TableParameter, List<T> Data, string Server)
        {
            while (true)
            {
                try
                {
                    // The DataTable is rebuilt on each try. The using declaration below disposes
                    // the connection when the try block ends, so a retry never reuses a timed-out
                    // connection.
                    DataTable DTR = ToDataTable<T>(Data);
                    using SqlConnection Conn = Connection(Server);
                    SqlCommand Command = Conn.CreateCommand();
                    Command.CommandType = CommandType.StoredProcedure;
                    Command.CommandText = ProcedureName;
                    // 5000 seconds is ten times the limit used by Run_NonqueryProcedure.
                    Command.CommandTimeout = 5000;
                    SqlParameter P1 = new SqlParameter() { ParameterName = TableParameter, SqlDbType = SqlDbType.Structured, Value = DTR };
                    Command.Parameters.Add(P1);
                    Command.ExecuteNonQuery();
                    Conn.Close();
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                    throw;
                }
                break;
            }


        }
        /// <summary>
        /// Sends the item table and the TweetsMedia table as two structured parameters and returns
        /// an open reader. The reader uses CloseConnection, so disposing it closes the connection.
        /// </summary>
        public static SqlDataReader Run_ProcedureWithTable<T>(string ProcedureName, string TableParameter, List<T> Data, string MediaParameter, List<RalriTro.Classes.TweetsMedia> media, string Server)
        {
            SqlDataReader Reader = null;
            while (true)
            {
                try
                {
                    DataTable DTR = ToDataTable<T>(Data);
                    DataTable Media_DTR = ToDataTable<TweetsMedia>(media);
                    // There is no using here because the connection must stay open for the
                    // returned reader, which closes it on disposal.
                    SqlConnection Conn = Connection(Server);
                    SqlCommand Command = Conn.CreateCommand();
                    Command.CommandType = CommandType.StoredProcedure;
                    Command.CommandText = ProcedureName;
                    Command.CommandTimeout = 5000;
                    SqlParameter P1 = new SqlParameter() { ParameterName = TableParameter, SqlDbType = SqlDbType.Structured, Value = DTR };
                    Command.Parameters.Add(P1);
                    P1 = new SqlParameter() { ParameterName = MediaParameter, SqlDbType = SqlDbType.Structured, Value = Media_DTR };
                    Command.Parameters.Add(P1);
                    Reader = Command.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                    throw;
                }
                break;
            }
            return Reader;
        }
        /// <summary>
        /// Combines a table-valued parameter with ordinary ones. Data goes in TableParameter as a
        /// structured table, and copies of the SqlParameter objects in Parameters are added after
        /// it, so the caller's originals can be used again.
        /// </summary>
        public static void Run_ProcedureWithTable<T>(string ProcedureName, string TableParameter, List<T> Data, ArrayList Parameters, string Server)
        {
            while (true)
            {
                try
                {
                    DataTable DTR = ToDataTable<T>(Data);
                    using SqlConnection Conn = Connection(Server);
                    SqlCommand Command = Conn.CreateCommand();
                    Command.CommandType = CommandType.StoredProcedure;
                    Command.CommandText = ProcedureName;
                    Command.CommandTimeout = 5000;
                    SqlParameter P1 = new SqlParameter() { ParameterName = TableParameter, SqlDbType = SqlDbType.Structured, Value = DTR };
                    Command.Parameters.Add(P1);
                    foreach (SqlParameter param in Parameters)
                    {
                        Command.Parameters.Add(((ICloneable)param).Clone());
                    }
                    Command.ExecuteNonQuery();
                    Conn.Close();
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                    throw;
                }
                break;
            }
            return;
        }
        /// <summary>
        /// Unlike Run_ScalarProcedure, the command has no explicit timeout, so the default of 30
        /// seconds applies. A timeout during ExecuteReader is not retried.
        /// </summary>
        public static SqlDataReader Run_ReaderProcedure(string ProcedureName, ArrayList Parameters, string Server)
        {
            SqlCommand Command = null;
            while (true)
            {
                try
                {
                    Command = Connection(Server).CreateCommand();
                    Command.CommandType = CommandType.StoredProcedure;
                    Command.CommandText = ProcedureName;
                    foreach (SqlParameter param in Parameters)
                    {
                        // Parameters are added as they are, not cloned, so each SqlParameter now
                        // belongs to this command. Adding the same instances to another command
                        // afterwards throws ArgumentException.
                        Command.Parameters.Add(param);
                    }
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                }
                break;
            }


            try
            {
                return Command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                Command.Connection.Dispose();
                throw;
            }
        }
        /// <summary>
        /// Returns the first column of the first row as an int and retries a timeout with fresh
        /// parameter copies. No command timeout is set, so the 30-second default applies. With no
        /// result set ExecuteScalar gives null, so ID becomes 0. A DBNull value makes
        /// Convert.ToInt32 throw InvalidCastException, and a decimal 42 becomes 42.
        /// </summary>
        public static int Run_ScalarProcedure(string ProcedureName, ArrayList Parameters, string Server)
        {
            int ID = 0;
            while (true)
            {
                try
                {
                    using (SqlConnection Conn = Connection(Server))
                    {
                        SqlCommand Command = Conn.CreateCommand();
                        Command.CommandType = CommandType.StoredProcedure;
                        Command.CommandText = ProcedureName;
                        foreach (SqlParameter param in Parameters)
                        {
                            Command.Parameters.Add(((ICloneable)param).Clone());
                        }
                        ID = Convert.ToInt32(Command.ExecuteScalar());
                        Conn.Close();
                    }
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                    throw;
                }
                break;
            }
            return ID;
        }
        /// <summary>
        /// Builds one column per public property of T, in the order TypeDescriptor returns them,
        /// using the underlying type for Nullable&lt;X&gt;. It then adds one row per item, storing
        /// null values as DBNull. For a type with int? Count and string Name, an item with Count
        /// null and Name "a" becomes the row (DBNull, "a") in columns typed Int32 and String. An
        /// empty list gives the columns and no rows.
        /// </summary>
        private static DataTable ToDataTable<T>(List<T> data)
        {
            DataTable DTR = new DataTable();
            while (true)
            {
                try
                {

                    PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
                    for (int i = 0; i < props.Count; i++)
                    {
                        PropertyDescriptor prop = props[i];
                        DTR.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                    }
                    // One buffer serves every row. Rows.Add builds a new row from the array's
                    // current values, so refilling the array for the next item leaves earlier rows
                    // unchanged.
                    object[] values = new object[props.Count];
                    foreach (T item in data)
                    {
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = props[i].GetValue(item) ?? DBNull.Value;
                        }
                        DTR.Rows.Add(values);
                    }
                }
                catch (SqlException ex)
                {
                    if (ex.Number == -2)
                        continue;
                }
                break;
            }
            return DTR;
        }
    }
}
