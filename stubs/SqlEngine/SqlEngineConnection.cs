// STAND-IN for the SQL engine that DAX2's LINQ to SQL DataContext was written against.
// Neither SQL Server nor SQL Server Compact can be had here, so this small DbConnection /
// DbCommand / DbTransaction wrapper hands every command on to SQLite (Mono.Data.Sqlite) and
// rewrites the one T-SQL shape SQLite lacks: a leading "SELECT TOP (n) " becomes "... LIMIT n".
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlEngine
{
    public class SqlEngineConnection : DbConnection
    {
        internal readonly SqliteConnection Inner;

        public SqlEngineConnection(string fileName)
        {
            Inner = new SqliteConnection("Data Source=" + fileName);
        }

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return "10.00.0000"; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Close() { Inner.Close(); }
        public override void Open() { Inner.Open(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlEngineTransaction(this, Inner.BeginTransaction());
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlEngineCommand(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqlEngineTransaction : DbTransaction
    {
        readonly SqlEngineConnection connection;
        internal readonly SqliteTransaction Inner;

        public SqlEngineTransaction(SqlEngineConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        // The wrapper, not the inner SQLite connection, or SubmitChanges finds a mismatch.
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    public class SqlEngineCommand : DbCommand
    {
        static readonly Regex topN = new Regex(@"^\s*SELECT\s+TOP\s*\((\d+)\)\s+", RegexOptions.IgnoreCase);
        readonly SqliteCommand inner = new SqliteCommand();
        SqlEngineConnection connection;
        SqlEngineTransaction transaction;

        public SqlEngineCommand(SqlEngineConnection connection)
        {
            DbConnection = connection;
        }

        public override string CommandText
        {
            get { return inner.CommandText; }
            set
            {
                Match m = value == null ? Match.Empty : topN.Match(value);
                inner.CommandText = m.Success ? "SELECT " + value.Substring(m.Length) + " LIMIT " + m.Groups[1].Value : value;
            }
        }

        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return inner.CommandType; } set { inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return inner.UpdatedRowSource; } set { inner.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (SqlEngineConnection)value;
                inner.Connection = connection == null ? null : connection.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = (SqlEngineTransaction)value;
                inner.Transaction = transaction == null ? null : transaction.Inner;
            }
        }

        public override void Cancel() { inner.Cancel(); }
        public override void Prepare() { inner.Prepare(); }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return inner.ExecuteReader(behavior); }
        public override int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return inner.ExecuteScalar(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
