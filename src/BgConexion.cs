/*
 * Runs SQL text and stored procedures through one ADO.NET connection created by a provider
 * factory. It returns the results as DataSets, DataTables, readers, scalars, row counts, booleans
 * or output-parameter values. The query methods open the connection only if it is closed, note
 * that in OpenOnce, and close it again at the end, so a caller who opens it first keeps it open
 * across calls. Most failures are not thrown: they are stored in LastException/ExceptionOcurr,
 * handed to Error.Agregar when Error is set, and reported through a sentinel return value. Readers
 * keep the connection open until CloseReaderAndConnection, and a transaction begun on the open
 * connection is shared by later commands until commit or rollback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

namespace CydaTec
{
    public class BgConexion
    {
        /// <summary>
        /// When left null, failures are only recorded in LastException and ExceptionOcurr;
        /// ExecuteCommandData is the one method that assigns a new instance here before reporting.
        /// </summary>
        private BGErrorRep _Error;
        /// <summary>
        /// Passed as the third argument of every Agregar call; it is set by the three-argument
        /// constructor or the ArchivoError property.
        /// </summary>
        private string _ArchivoError;
        public BGErrorRep Error
        {
            get { return _Error; }
            set { _Error = value; }
        }
        public string ArchivoError
        {
            get { return _ArchivoError; }
            set { _ArchivoError = value; }
        }
        /// <summary>
        /// Used as CommandTimeout only by the three FillDataTable overloads that take just a query
        /// (with or without parameters) and by the three ExecuteReader overloads; every other
        /// command keeps the provider default.
        /// </summary>
        private int TimeOut = 6000000;
        /// <summary>
        /// Set once in the constructor; every connection, command and data adapter in the class
        /// comes from this factory, so they all belong to the same provider.
        /// </summary>
        private DbProviderFactory oProviderFactory = null;
        /// <summary>
        /// Shared between calls: a method sets it only when it had to open the connection itself,
        /// then closes the connection and resets it to false before returning. A connection the
        /// caller opened beforehand is therefore left open.
        /// </summary>
        private bool OpenOnce = false;
        /// <summary>
        /// Replaced by every OpenConnection call, so a reference taken from this field before a
        /// reopen points to the old connection.
        /// </summary>
        public DbConnection oConnection = null;
        /// <summary>
        /// Overwritten by each Fill call; nothing else reads it between calls.
        /// </summary>
        private DbDataAdapter oDataAdapter = null;
        /// <summary>
        /// Holds the command of the latest reader, FillDataSet(list) or parameterised FillDataTable
        /// call; the ExecuteNonQuery, ExecuteScalar and ExecuteCommand methods use a local variable
        /// of the same name instead.
        /// </summary>
        private DbCommand oCommand = null;
        /// <summary>
        /// Created by BeginTransaction and reused by every ExecuteTransaction* call, so its
        /// CommandText, CommandType and parameters carry over from one call to the next.
        /// </summary>
        private DbCommand oTransactionCommand = null;
        /// <summary>
        /// Kept in step with bExceptionOcurr by the two properties below: setting an exception
        /// raises the flag, and clearing the flag drops the exception.
        /// </summary>
        private Exception oLastException = null;
        private bool bExceptionOcurr = false;
        /// <summary>
        /// Non-null only between BeginTransaction and Commit/RollBackTransaction; the methods that
        /// check it enlist their command only while it is set.
        /// </summary>
        private DbTransaction oTransaction = null;
        private string sConnectionString = "";
        private string sConnectionProvider = "";

        /// <summary>
        /// GetFactory throws for a provider invariant name that is not registered. The connection
        /// created here has no connection string and starts Closed, so the first query goes through
        /// OpenConnection, which replaces it.
        /// </summary>
        public BgConexion(string strCadenaConexion, string strProvider)
        {
            this.sConnectionProvider = strProvider;
            this.sConnectionString = strCadenaConexion;
            
            oProviderFactory = DbProviderFactories.GetFactory(this.sConnectionProvider);
            oConnection = oProviderFactory.CreateConnection();
        }
        /// <summary>
        /// Same as the two-argument constructor, but it also stores the name passed to every
        /// Agregar call.
        /// </summary>
        public BgConexion(string strCadenaConexion, string strProvider, string sArchivo)
        {
            this.sConnectionProvider = strProvider;
            this.sConnectionString = strCadenaConexion;
            _ArchivoError = sArchivo;
            oProviderFactory = DbProviderFactories.GetFactory(this.sConnectionProvider);
            oConnection = oProviderFactory.CreateConnection();
        }

        #region SQL Server Service for this class
        public bool ExceptionOcurr
        {
            get
            {
                return bExceptionOcurr;
            }
            // Each query method sets this to false first, so after a call the flag and
            // LastException describe only that call.
            set
            {
                bExceptionOcurr = value;
                //si no se dio error lo mas probable es que se mande aqui con un false
                //en este caso voy a limpiar la ultima excepcion dada si es false
                if (!value)
                    oLastException = null;
            }
        }

        public Exception LastException
        {
            get
            {
                return oLastException;
            }
            set
            {
                // Assigning null also clears the flag, so the two properties can be reset through
                // either one.
                oLastException = value;
                if (value != null) { bExceptionOcurr = true; }
                else { bExceptionOcurr = false; }
            }
        }
        /// <summary>
        /// Open connection with string and provider
        /// </summary>
        public void OpenConnection()
        {
            // Each call builds a new connection instead of reopening the existing object, so any
            // reader or transaction tied to the previous connection keeps pointing at that old
            // one.
            try
            {
                oConnection = oProviderFactory.CreateConnection();
                oConnection.ConnectionString = sConnectionString;
                oConnection.Open();
            }
            catch (Exception Ex)
            {
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
                // Logs the failure when Error is assigned and then rethrows it, so callers of
                // OpenConnection see open failures as exceptions and not as return values.
                throw (Ex);
            }
        }

        /// <summary>
         /// Close our connection
         /// </summary>
        public void CloseConnection()
        {
            // Only an Open connection is closed; a Closed or Broken connection is left as it is. A
            // failure is passed to Agregar and swallowed rather than rethrown.
            try
            {
                if (oConnection.State == ConnectionState.Open) oConnection.Close();
            }
            catch (Exception Ex)
            {
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
        }

        /// <summary>
        /// Validate table has record
        /// </summary>
        /// <param name="dtRegistro"></param>
        /// <returns></returns>
        public bool ValidateDataTable(DataTable dtRegistro)
        {
            // Returns false both for a null table and for a table with zero rows; for example, a
            // table with 3 rows gives true.
            bool b;
            if (dtRegistro != null)
            {
                b = dtRegistro.Rows.Count > 0;
                if (!b)
                {
                    return false;
                }
            }
            else return false;
            return true;
        }
        /// <summary>
        /// Validate set has record
        /// </summary>
        /// <param name="dsRegistro"></param>
        /// <returns></returns>
        public bool ValidateDataSet(DataSet dsRegistro)
        {
            // Only the first table is checked: a DataSet whose Tables[0] is empty gives false even
            // if a later table has rows.
            bool b;
            if (dsRegistro != null)
            {
                b = dsRegistro.Tables.Count > 0;
                if (!b)
                {
                    return false;
                }
                b = dsRegistro.Tables[0].Rows.Count > 0;
                if (!b)
                {
                    return false;
                }
            }
            else return false;
            return true;
        }
        /// <summary>
         /// Finction to return a instance of a DataSet with a command are sent in parameter
         /// </summary>
         /// <param name="saSelectQuery"></param>
         /// <returns></returns>
        public DataSet FillDataSet(string saSelectQuery)
        {

            // On success the caller gets this set, in which Fill names the new table "Table"; on a
            // DbException the method returns null instead.
            DataSet tmpDataSet = new DataSet();
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                // Opening only a Closed connection lets a caller who opened it earlier run several
                // calls on one connection, since OpenOnce stays false and nothing is closed at the
                // end.
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                //select command


                oDataAdapter = oProviderFactory.CreateDataAdapter();
                oDataAdapter.SelectCommand = oProviderFactory.CreateCommand();
                oDataAdapter.SelectCommand.CommandText = saSelectQuery;
                oDataAdapter.SelectCommand.Connection = oConnection;
                // No CommandTimeout or Transaction is set on this command, so it uses the provider
                // default and does not enlist in an active transaction.
                oDataAdapter.Fill(tmpDataSet);
            }
            catch (DbException Ex)
            {
                // Only DbException is caught; any other exception leaves the method before the
                // close step below.
                tmpDataSet = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            // This runs after both success and a caught DbException, so a connection this call
            // opened is closed in either case.
            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return tmpDataSet;
        }

        /// <summary>
         /// Finction to return a instance of a DataSet with a command are sent in parameter
         /// </summary>
         /// <param name="saSelectQuery"></param>
         /// <returns></returns>
        public DataSet FillDataSet(string saSelectQuery, List<DbParameter> oParameterCollection)
        {

            // Runs the stored procedure named by saSelectQuery with the given parameters and
            // returns its result sets, or null on a DbException.
            DataSet tmpDataSet = new DataSet();
            int iCounter;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }

                oCommand = oProviderFactory.CreateCommand();
                oCommand.CommandText = saSelectQuery;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;
                // A null list is accepted here and runs the procedure with no parameters.
                if (oParameterCollection != null)
                {
                    for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                    {
                        // The caller's parameter objects themselves are added, not copies, so
                        // output values end up in those same objects.
                        oCommand.Parameters.Add(oParameterCollection[iCounter]);
                    }
                }
                ////select command

                oDataAdapter = oProviderFactory.CreateDataAdapter();
                // Reusing oCommand as the SelectCommand carries over both the parameters and the
                // StoredProcedure command type.
                oDataAdapter.SelectCommand = oCommand;
                oDataAdapter.Fill(tmpDataSet);
            }
            catch (DbException Ex)
            {
                tmpDataSet = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return tmpDataSet;
        }

        /// <summary>
        /// Runs SQL text into a new table and returns it, or null on a DbException; LastException
        /// then holds the cause.
        /// </summary>
        public DataTable FillDataTable(string sSelectCmd)
        {
            DataTable tmpDataTable = new DataTable();
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {

                    OpenConnection();
                    OpenOnce = true;

                }
                oDataAdapter = oProviderFactory.CreateDataAdapter();
                oDataAdapter.SelectCommand = oProviderFactory.CreateCommand();
                oDataAdapter.SelectCommand.CommandText = sSelectCmd;
                oDataAdapter.SelectCommand.Connection = oConnection;
                // This overload and the parameterised FillDataTable(string, …) overloads are the
                // only Fill methods that apply TimeOut.
                oDataAdapter.SelectCommand.CommandTimeout = TimeOut;
                // This is the only Fill method that joins the active transaction; outside a
                // transaction oTransaction is null, which leaves the command unenlisted.
                oDataAdapter.SelectCommand.Transaction = oTransaction;
                //fill the data table with the command sent
                oDataAdapter.Fill(tmpDataTable);
            }
            catch (DbException Ex)
            {
                LastException = Ex;
                tmpDataTable = null;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return tmpDataTable;
        }

        /// <summary>
        /// Fills the caller's table and returns that same instance. DbDataAdapter.Fill adds rows to
        /// any already in the table, merging them by primary key when one is defined.
        /// </summary>
        public DataTable FillDataTable(DataTable dataTable, string sSelectCmd)
        {
            try
            {
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                //select command
                oDataAdapter = oProviderFactory.CreateDataAdapter();
                oDataAdapter.SelectCommand = oProviderFactory.CreateCommand();
                oDataAdapter.SelectCommand.CommandText = sSelectCmd;
                oDataAdapter.SelectCommand.Connection = oConnection;
                //fill the data table with the command sent
                oDataAdapter.Fill(dataTable);
            }
            catch (DbException Ex)
            {
                LastException = Ex;
                // On failure the method returns null, but the caller's own table reference keeps
                // whatever rows it held before.
                dataTable = null;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return dataTable;
        }
        /// <summary>
        /// Return datatable with query table and parameters are sent in array of list on database
        /// </summary>
        /// <param name="dataTable">out</param>
        /// <param name="sSelectCmd"></param>
        /// <param name="oParameterCollection"></param>
        /// <returns></returns>
        public DataTable FillDataTable(DataTable dataTable, string sSelectCmd, List<DbParameter> oParameterCollection)
        {
            int iCounter;
            try
            {
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                oCommand.CommandText = sSelectCmd;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;
                // The list must not be null here, unlike in FillDataSet(string, list), which
                // checks for it.
                for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }
                oDataAdapter = oProviderFactory.CreateDataAdapter();
                oDataAdapter.SelectCommand = oCommand;
                oDataAdapter.Fill(dataTable);
            }
            catch (DbException Ex)
            {
                dataTable = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return dataTable;
        }
        /// <summary>
        /// Runs the named stored procedure with the given parameters and TimeOut into a new table;
        /// it returns null on a DbException.
        /// </summary>
        public DataTable FillDataTable(string sSelectCmd, List<DbParameter> oParameterCollection)
        {
            DataTable tmpDataTable = new DataTable();
            int iCounter;
            try
            {

                //Add the OPEN CONNECTION

                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {

                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                oCommand.CommandText = sSelectCmd;
                oCommand.Connection = oConnection;
                oCommand.CommandTimeout = TimeOut;
                oCommand.CommandType = CommandType.StoredProcedure;
                // A null list fails here with an exception that is not a DbException, so it is not
                // caught by the handler below.
                for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }

                oDataAdapter = oProviderFactory.CreateDataAdapter();
                oDataAdapter.SelectCommand = oCommand;
                //fill the data table with the command sent
                oDataAdapter.Fill(tmpDataTable);
            }
            catch (DbException Ex)
            {
                tmpDataTable = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return tmpDataTable;
        }

        /// <summary>
        /// Same as the list overload, but it takes an array by ref; the array reference itself is
        /// never reassigned, and its parameter objects receive any output values.
        /// </summary>
        public DataTable FillDataTable(string sSelectCmd, ref DbParameter[] oParameterCollection)
        {
            DataTable tmpDataTable = new DataTable();
            int iCounter;
            try
            {

                //Add the OPEN CONNECTION

                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {

                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                oCommand.CommandText = sSelectCmd;
                oCommand.Connection = oConnection;
                oCommand.CommandTimeout = TimeOut;
                oCommand.CommandType = CommandType.StoredProcedure;
                for (iCounter = 0; iCounter < oParameterCollection.Length; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }


                oDataAdapter = oProviderFactory.CreateDataAdapter();
                oDataAdapter.SelectCommand = oCommand;
                //fill the data table with the command sent
                oDataAdapter.Fill(tmpDataTable);
            }
            catch (DbException Ex)
            {
                tmpDataTable = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return tmpDataTable;
        }

        /// <summary>
        /// Leaves the connection open because the returned reader needs it, and OpenOnce is not
        /// set. The caller must pass the reader to CloseReaderAndConnection, which also closes the
        /// connection.
        /// </summary>
        public DbDataReader ExecuteReader(string strQry)
        {
            DbDataReader tmpDataReader = null;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    // Unlike the Fill methods, OpenOnce is not recorded here, so nothing in this
                    // method closes the connection on success or on failure.
                    OpenConnection();
                }
                oCommand = oProviderFactory.CreateCommand();
                oCommand.CommandText = strQry;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.Text;
                oCommand.CommandTimeout = TimeOut;
                //execute reader
                tmpDataReader = oCommand.ExecuteReader();
                //end executation rader
            }
            catch (Exception Ex)
            {
                // Every exception type is caught here, so a failure shows up only as a null reader
                // plus LastException.
                tmpDataReader = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            return tmpDataReader;
        }
        /// <summary>
        /// Stored-procedure reader using the given parameter list; the connection and close rules
        /// are the same as in ExecuteReader(string).
        /// </summary>
        public DbDataReader ExecuteReader(string strQry, List<DbParameter> oParameterCollection)
        {
            DbDataReader tmpDataReader = null;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                int iCounter;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                }
                oCommand = oProviderFactory.CreateCommand();
                
                //asssign the command with the data
                oCommand.CommandText = strQry;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;
                oCommand.CommandTimeout = TimeOut;
                //Go to the command and add each parameter
                for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                //execute reader
                tmpDataReader = oCommand.ExecuteReader();
                //end executation rader
            }
            catch (Exception Ex)
            {
                tmpDataReader = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            return tmpDataReader;
        }

        /// <summary>
        /// Array form of the stored-procedure reader; the array is read but never reassigned.
        /// </summary>
        public DbDataReader ExecuteReader(string strQry, ref DbParameter[] oParameterCollection)
        {
            DbDataReader tmpDataReader = null;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                int iCounter;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                }
                oCommand = oProviderFactory.CreateCommand();
                //asssign the command with the data
                oCommand.CommandText = strQry;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;
                oCommand.CommandTimeout = TimeOut;
                //Go to the command and add each parameter
                for (iCounter = 0; iCounter < oParameterCollection.Length; iCounter++)
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                //execute reader
                tmpDataReader = oCommand.ExecuteReader();
                //end executation rader
            }
            catch (Exception Ex)
            {
                tmpDataReader = null;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }
            return tmpDataReader;
        }
        /// <summary>
        /// Closes the connection even when it was open before the reader was created, so calling
        /// this inside a caller-managed connection or transaction ends that connection too.
        /// </summary>
        public void CloseReaderAndConnection(DbDataReader oReader)
        {
            // A null reader, which is what the ExecuteReader methods return on failure, is
            // skipped, but the connection is still closed.
            if (oReader != null)
            {
                if (!oReader.IsClosed)
                {
                    oReader.Close();
                }
                oReader.Dispose();
            }
            CloseConnection();
        }
        /// <summary>
        /// Returns the affected-row count from ExecuteNonQuery, or -1 when any exception is caught.
        /// Check ExceptionOcurr to tell a failure from a provider that itself returns -1.
        /// </summary>
        public int ExecuteNonQuery(string strCommand)
        {
            int iRows = 0;
            // This local variable hides the oCommand field, so this call leaves the field
            // untouched.
            DbCommand oCommand;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.Text;
                // Enlisting is needed while a transaction is active; outside one oTransaction is
                // null and the command runs on its own.
                if (oTransaction!=null) oCommand.Transaction = oTransaction;


                iRows = oCommand.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                LastException = Ex;
                // Unlike the other handlers, this reports the stack trace followed by the command
                // text rather than Ex.Message.
                if (_Error != null) _Error.Agregar(Ex, Ex.StackTrace+strCommand, _ArchivoError);
                iRows = -1;
            }
            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }
            return iRows;
        }
        /// <summary>
        /// This stored-procedure overload enlists in an active transaction, like the ref-array
        /// overload.
        /// </summary>
        public int ExecuteNonQuery(string strCommand, List<DbParameter> oParameterCollection)
        {
            // Starts at -1, so a failure before execution and a caught exception both return -1.
            int iRows = -1;
            DbCommand oCommand;
            int iCounter;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                if (oTransaction != null) oCommand.Transaction = oTransaction;
                oCommand.CommandType = CommandType.StoredProcedure;

                for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }
                iRows = oCommand.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
                iRows = -1;
            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }


            return iRows;
        }
        /// <summary>
        /// Array form of the stored-procedure ExecuteNonQuery; like the list form, it enlists in an
        /// active transaction and returns -1 on any exception.
        /// </summary>
        public int ExecuteNonQuery(string strCommand, ref DbParameter[] oParameterCollection)
        {
            int iRows = -1;
            DbCommand oCommand;
            int iCounter;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                if (oTransaction != null) oCommand.Transaction = oTransaction;
                oCommand.CommandType = CommandType.StoredProcedure;
                for (iCounter = 0; iCounter < oParameterCollection.Length; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }
                iRows = oCommand.ExecuteNonQuery();
            }
            catch (Exception Ex)
            {
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
                iRows = -1;
            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }


            return iRows;
        }

        /// <summary>
        /// Returns the first column of the first row converted to int. No row gives null, which
        /// Convert.ToInt32 turns into 0 without error, while a DBNull value makes the conversion
        /// throw, so the result is 0 with LastException set.
        /// </summary>
        public int ExecuteScalarInt(string strCommand)
        {
            DbCommand oCommand;
            // A result of 0 can mean a real zero, no row, or a failure; only ExceptionOcurr tells
            // them apart.
            int iResult = 0;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;
                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                // No Transaction is assigned, so this command does not join an active transaction.
                oCommand.CommandType = CommandType.Text;
                iResult = Convert.ToInt32(oCommand.ExecuteScalar());
            }
            catch (Exception Ex)
            {
                iResult = 0;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }

            return iResult;
        }
        /// <summary>
        /// Stored-procedure form of ExecuteScalarInt, with the same conversion rules: null gives 0,
        /// and DBNull throws and also ends as 0.
        /// </summary>
        public int ExecuteScalarInt(string strCommand,List<DbParameter> oParameterCollection)
        {
            DbCommand oCommand;
            int iResult = 0; int iCounter;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;
                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;

                for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }
                iResult = Convert.ToInt32(oCommand.ExecuteScalar());
            }
            catch (Exception Ex)
            {
                iResult = 0;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }

            return iResult;
        }
        /// <summary>
        /// Convert.ToString turns both a missing row (null) and a DBNull value into an empty
        /// string, so "" is also what a failure returns.
        /// </summary>
        public string ExecuteScalarString(string strCommand)
        {
            DbCommand oCommand;
            string sResult=string.Empty;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;
                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.Text;
                sResult = Convert.ToString(oCommand.ExecuteScalar());
            }
            catch (Exception Ex)
            {
                sResult = string.Empty;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }

            return sResult;
        }
        /// <summary>
        /// Stored-procedure form of ExecuteScalarString; a null, DBNull or failed result all come
        /// back as an empty string.
        /// </summary>
        public string ExecuteScalarString(string strCommand, List<DbParameter> oParameterCollection)
        {
            DbCommand oCommand;
            string sResult = string.Empty; int iCounter;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;
                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;

                for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }
                sResult = Convert.ToString(oCommand.ExecuteScalar());
            }
            catch (Exception Ex)
            {
                sResult = string.Empty;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }

            return sResult;
        }
        /// <summary>
        /// Runs a stored procedure and returns the Output and InputOutput parameter values as
        /// strings keyed by parameter name. sError records the last step reached, and that step
        /// goes into the error message if the call fails.
        /// </summary>
        public Dictionary<string, string> ExecuteCommandData(string strCommand, List<DbParameter> oParameterCollection)
        {
            string sError = "Inicio";
            Dictionary<string, string> oList = new Dictionary<string, string>();
            sError = "Antes de try";
            try
            {

                //Add the OPEN CONNECTION
                sError = " INICIO TRY ";
                ExceptionOcurr = false;
                sError = " ANTES DE ABRIR CONEXION TRY ";
                if (oConnection.State == ConnectionState.Closed)
                {
                    sError = " ANTES DE ABRIR CONEXION ";
                    OpenConnection();
                    OpenOnce = true;
                }
                sError = " ANTES DE CREAR COMMAND ";
                DbCommand oCommand = oProviderFactory.CreateCommand();
                sError = " DESPUES DE CREAR COMMAND ";
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                sError = " DESPUES DE ASIGNAR NOMBRE DEL PROCEDIMIENTO ";
                oCommand.Connection = oConnection;
                sError = "despues de asignar connection";
                
                oCommand.CommandType = CommandType.StoredProcedure;
                sError = "despues de asignar commandtype";
                if (oTransaction != null) oCommand.Transaction = oTransaction;
                sError = "despues de otransaction";
                // Appends "-0-" per parameter, so with two parameters a failure in the second Add
                // reports "despues de otransaction-0--0-".
                for (int iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                    sError += "-0-";
                }
                sError = "despues de asignar parametros";
                oCommand.ExecuteNonQuery();
                sError = "despues de executenonquery";
                // Output values are only filled in once ExecuteNonQuery has run, which is why this
                // loop follows it.
                foreach (DbParameter oParameter in oParameterCollection)
                {
                    sError += "1";
                    if (oParameter.Direction == ParameterDirection.InputOutput || oParameter.Direction == ParameterDirection.Output)
                    {
                        // A null Value makes ToString throw, and two output parameters with the
                        // same name make Add throw. Either ends in the catch, which returns
                        // whatever entries were added before.
                        oList.Add(oParameter.ParameterName, oParameter.Value.ToString());
                    }
                }
                sError = "Realizado";
            }
            catch (Exception Ex)
            {
                sError += "Exception";
                LastException = Ex;
                // Always replaces Error with a new BGErrorRep before reporting, so in this method
                // the failure reaches Agregar even when Error was null, and any earlier Error
                // object is replaced.
                _Error=new BGErrorRep();
                // The message is the step breadcrumb, then "---", then the exception text; for
                // example, a failure after "despues de executenonquery" plus one "1" reports that
                // text with "1" appended.
                _Error.Agregar(Ex, sError+"---"+Ex.Message,_ArchivoError);
            }

            if (OpenOnce)
            {
                sError += " antes de cerrar conexion";
                CloseConnection();
                OpenOnce = false;
            }

            sError += " antes de return";
            return oList;
        }
        /// <summary>
        /// Runs SQL text and returns true once ExecuteNonQuery finishes, whatever the row count;
        /// any exception gives false.
        /// </summary>
        public bool ExecuteCommand(string strCommand)
        {
            bool bRes = false;
            DbCommand oCommand;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                //asssign the command with the data
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.Text;
                if (oTransaction != null) oCommand.Transaction = oTransaction;

                oCommand.ExecuteNonQuery();
                bRes = true;
            }
            catch (Exception Ex)
            {
                bRes = false;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }

            return bRes;

        }
        /// <summary>
        /// Stored-procedure form: true when execution completes, false on any exception. It enlists
        /// in an active transaction.
        /// </summary>
        public bool ExecuteCommand(string strCommand, List<DbParameter> oParameterCollection)
        {
            bool bRes = false;
            DbCommand oCommand;
            int iCounter;
            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;
                if (oTransaction != null) oCommand.Transaction = oTransaction;

                for (iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oCommand.Parameters.Add(oParameterCollection[iCounter]);
                }
                oCommand.ExecuteNonQuery();
                bRes = true;
            }
            catch (Exception Ex)
            {
                bRes = false;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }

            return bRes;
        }
        /// <summary>
        /// Array form; foreach over a null array throws inside the try, so it ends as false with
        /// LastException set.
        /// </summary>
        public bool ExecuteCommand(string strCommand, ref DbParameter[] oParametros)
        {
            bool bRes = false;
            DbCommand oCommand;

            try
            {

                //Add the OPEN CONNECTION
                ExceptionOcurr = false;
                if (oConnection.State == ConnectionState.Closed)
                {
                    OpenConnection();
                    OpenOnce = true;

                }
                oCommand = oProviderFactory.CreateCommand();
                //mandar los datos al command
                oCommand.CommandText = strCommand;
                oCommand.Connection = oConnection;
                oCommand.CommandType = CommandType.StoredProcedure;
                if (oTransaction != null) oCommand.Transaction = oTransaction;
                foreach (DbParameter oParameter in oParametros)
                {
                    oCommand.Parameters.Add(oParameter);
                }
                oCommand.ExecuteNonQuery();
                bRes = true;
            }
            catch (Exception Ex)
            {
                bRes = false;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
            }

            if (OpenOnce)
            {
                CloseConnection();
                OpenOnce = false;
            }

            return bRes;
        }
        /// <summary>
        /// The connection must already be open, because BeginTransaction needs an open connection.
        /// Later calls then see it Open, leave OpenOnce false and do not close it, so the
        /// transaction stays usable. ExecuteNonQuery, ExecuteCommand, ExecuteCommandData and
        /// FillDataTable(string) enlist in it.
        /// </summary>
        public void BeginTransaction()
        {
            oTransaction = oConnection.BeginTransaction();
            oTransactionCommand = oConnection.CreateCommand();
            oTransactionCommand.Transaction = oTransaction;
        }
        /// <summary>
        /// Must follow BeginTransaction, since both fields are used without a null check. Resetting
        /// oTransaction to null stops later commands from enlisting. The connection is not closed
        /// here.
        /// </summary>
        public void CommitTransaction()
        {
            oTransaction.Commit();
            oTransactionCommand.Dispose();
            oTransactionCommand.Transaction = null;
            oTransactionCommand = null;
            oTransaction.Dispose();
            oTransaction = null;
        }
        /// <summary>
        /// Same cleanup as CommitTransaction, but rolls back instead, and it must likewise follow
        /// BeginTransaction.
        /// </summary>
        public void RollBackTransaction()
        {
            oTransaction.Rollback();
            oTransactionCommand.Dispose();
            oTransactionCommand.Transaction = null;
            oTransactionCommand = null;
            oTransaction.Dispose();
            oTransaction = null;
        }
        /// <summary>
        /// execute specific query in related to transaction start
        /// </summary>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public bool ExecuteTransactionCommand(string strCommand)
        {
            // Uses the shared transaction command, so BeginTransaction must have run first;
            // otherwise the null command throws and the call returns false.
            try
            {
                ExceptionOcurr = false;
                // Parameters are not cleared here, so any left by an earlier call to the
                // parameterised overload stay on the shared command.
                oTransactionCommand.CommandType = CommandType.Text;
                oTransactionCommand.CommandText = strCommand;
                oTransactionCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception Ex)
            {
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
                return false;
            }

        }
        /// <summary>
        /// Execute command related to transaction
        /// </summary>
        /// <param name="strCommand"></param>
        /// <param name="oParameterCollection"></param>
        /// <returns></returns>
        public bool ExecuteTransactionCommand(string strCommand, List<DbParameter> oParameterCollection)
        {
            try
            {
                ExceptionOcurr = false;
                oTransactionCommand.CommandType = CommandType.Text;
                oTransactionCommand.CommandText = strCommand;
                // Clearing first stops parameters from a previous call on the shared command from
                // being sent again.
                oTransactionCommand.Parameters.Clear();

                for (int iCounter = 0; iCounter < oParameterCollection.Count; iCounter++)
                {
                    oTransactionCommand.Parameters.Add(oParameterCollection[iCounter]);
                }

                oTransactionCommand.ExecuteNonQuery();
                return true;
            }
            catch (Exception Ex)
            {
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
                return false;
            }
        }

        /// <summary>
        /// Esecute query related a transaction and return a commited
        /// </summary>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public bool ExecuteTransactionNonQuery(string strCommand)
        {
            // Returns true only when at least one row is affected. For example, an UPDATE that
            // matches 0 rows returns false while ExceptionOcurr stays false, so the flag tells
            // that case apart from a failure.
            try
            {
                ExceptionOcurr = false;
                oTransactionCommand.CommandType = CommandType.Text;
                oTransactionCommand.CommandText = strCommand;

                if (oTransactionCommand.ExecuteNonQuery() > 0)
                    return true;
                return false;
            }
            catch (Exception Ex)
            {
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// A DBNull column becomes ""; any other value is read with GetString, which expects the
        /// column to hold a string.
        /// </summary>
        public string getSqlString(DbDataReader oDataReader, int iColumnIndex)
        {
            if (oDataReader.GetValue(iColumnIndex) is DBNull)
                return "";
            return oDataReader.GetString(iColumnIndex);
        }
        /// <summary>
        /// A DBNull column becomes 0, so a stored 0 and a missing value look the same to the
        /// caller.
        /// </summary>
        public int getSqlInt32(DbDataReader oDataReader, int iColumnIndex)
        {
            if (oDataReader.GetValue(iColumnIndex) is DBNull)
                return 0;
            return oDataReader.GetInt32(iColumnIndex);
        }
        /// <summary>
        /// A DBNull column becomes 0, matching getSqlInt32.
        /// </summary>
        public decimal getSqlDecimal(DbDataReader oDataReader, int iColumnIndex)
        {
            if (oDataReader.GetValue(iColumnIndex) is DBNull)
                return 0;
            return oDataReader.GetDecimal(iColumnIndex);
        }

        /// <summary>
         /// validate the query by reader information
         /// </summary>
         /// <param name="strCommand"></param>
         /// <returns></returns>
        public bool QueryWithRecords(string strCommand)
        {
            // True when the text query returns at least one row. A failed query gives a null
            // reader from ExecuteReader, which catches every exception, so it also ends as false.
            DbDataReader oReader;
            bool bRes;
            try
            {
                ExceptionOcurr = false;
                // The reader is passed to CloseReaderAndConnection once it has been read.
                oReader = ExecuteReader(strCommand);
                if (oReader != null)
                {
                    if (oReader.Read())
                    {
                        bRes = true;
                    }
                    else
                    {
                        bRes = false;
                    }
                }
                else
                {
                    bRes = false;
                }
                // Runs for a null reader too, so the connection is always closed before the method
                // returns, even if the caller had opened it.
                CloseReaderAndConnection(oReader);
            }
            catch (DbException Ex)
            {
                bRes = false;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }
            return bRes;
        }

        /// <summary>
        /// Reads the first column of the first row as Int32 and returns true only if it is above 0;
        /// for example, 3 gives true, while 0 or no row at all gives false.
        /// </summary>
        public bool QueryWithRecordsCounter(string strCommand)
        {
            DbDataReader oReader;
            bool bRes = false;
            try
            {
                ExceptionOcurr = false;
                oReader = ExecuteReader(strCommand);
                if (oReader != null)
                {
                    if (oReader.Read())
                    {
                        // GetInt32 needs an int column; a DBNull value or another type throws
                        // here, and only a DbException is caught below.
                        int iCount = oReader.GetInt32(0);
                        if (iCount>0) bRes = true; else bRes = false;
                    }
                }
                else
                {
                    bRes = false;
                }
                CloseReaderAndConnection(oReader);
            }
            catch (DbException Ex)
            {
                bRes = false;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }
            return bRes;
        }
        /// <summary>
        /// Same check as the text version, but it runs a stored procedure with the given parameters
        /// through ExecuteReader(string, list).
        /// </summary>
        public bool QueryWithRecordsCounter(string strCommand,List<DbParameter> oParameterCollection)
        {
            DbDataReader oReader;
            bool bRes = false;
            try
            {
                ExceptionOcurr = false;
                oReader = ExecuteReader(strCommand,oParameterCollection);
                if (oReader != null)
                {
                    if (oReader.Read())
                    {
                        int iCount = oReader.GetInt32(0);
                        if (iCount > 0) bRes = true; else bRes = false;
                    }
                }
                else
                {
                    bRes = false;
                }
                CloseReaderAndConnection(oReader);
            }
            catch (DbException Ex)
            {
                bRes = false;
                LastException = Ex;
                if (_Error != null) _Error.Agregar(Ex, Ex.Message, _ArchivoError);

            }
            return bRes;
        }
    }
}
