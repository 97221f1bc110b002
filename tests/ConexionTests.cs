/*
 * Integration tests that run BgConexion against the BackEnd database with MySqlConnector
 * parameters. They cover connection handling, filling from SQL text or stored procedures, readers,
 * commands, scalars, output parameters, transactions and row checks. xUnit builds a new instance
 * per test, so each test gets its own connection and its own temporary log path, and assertions on
 * whether that log exists see only that test's failures. Tests add only rows with id 100 or more;
 * Nuevos counts them and Dispose deletes them. Sharing the BaseDeDatos collection keeps xUnit from
 * running these tests in parallel on the same tables.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using CydaTec;
using MySqlConnector;
using Xunit;

namespace Tests
{
    // Pruebas contra la base de datos de db/backend.sql; cada una deja los renglones como los encontro
    [Collection("BaseDeDatos")]
    public class ConexionTests : IDisposable
    {
        private readonly ConnectionStringSettings oCadena = ConfigurationManager.ConnectionStrings["BackEnd"];
        /// <summary>
        /// A GUID name per instance keeps logs from different tests apart; the file only appears
        /// once something is reported.
        /// </summary>
        private readonly string sLog = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
        private readonly BgConexion oConexion;

        public ConexionTests()
        {
            oConexion = new BgConexion(oCadena.ConnectionString, oCadena.ProviderName, sLog);
            oConexion.Error = new BGErrorRep();
        }

        /// <summary>
        /// Runs after every test, even a failed one, so the seeded table is back to its rows before
        /// the next test counts them.
        /// </summary>
        public void Dispose()
        {
            oConexion.CloseConnection();
            // A separate instance does the cleanup, so the delete does not depend on the
            // connection or transaction state the test left in oConexion.
            BgConexion oLimpia = new BgConexion(oCadena.ConnectionString, oCadena.ProviderName, sLog);
            oLimpia.Error = new BGErrorRep();
            oLimpia.ExecuteCommand("DELETE FROM articulo WHERE id >= 100");
            // File.Delete does not throw when the file was never created, which is the case after
            // a test with no failures.
            File.Delete(sLog);
        }

        /// <summary>
        /// Counts the rows in the id range that Dispose removes, so each test can check exactly
        /// what it added or rolled back.
        /// </summary>
        private int Nuevos()
        {
            return oConexion.ExecuteScalarInt("SELECT COUNT(*) FROM articulo WHERE id >= 100");
        }

        [Fact]
        public void AbreYCierraLaConexion()
        {
            // The State checks read the underlying connection directly to confirm OpenConnection
            // and CloseConnection really change it.
            oConexion.OpenConnection();
            Assert.Equal(ConnectionState.Open, oConexion.oConnection.State);
            oConexion.CloseConnection();
            Assert.Equal(ConnectionState.Closed, oConexion.oConnection.State);
        }

        [Fact]
        public void ContrasenaErroneaLanzaYQuedaEnLaBitacora()
        {
            DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder();
            oBuilder.ConnectionString = oCadena.ConnectionString;
            // Only the password is swapped, so the failure comes from authentication and not from
            // a bad host or provider.
            oBuilder["Password"] = "mala";
            BgConexion oMala = new BgConexion(oBuilder.ConnectionString, oCadena.ProviderName, sLog);
            oMala.Error = new BGErrorRep();
            // Unlike the fill and command methods, OpenConnection lets the provider exception
            // through, and the failure is still written to the log.
            Assert.ThrowsAny<DbException>(() => oMala.OpenConnection());
            Assert.True(File.Exists(sLog));
        }

        [Fact]
        public void LlenaDeConsultaYDeProcedimiento()
        {
            // The seeded table holds three rows; both fill methods must agree on that count.
            Assert.Equal(3, oConexion.FillDataSet("SELECT * FROM articulo").Tables[0].Rows.Count);
            Assert.Equal(3, oConexion.FillDataTable("SELECT * FROM articulo").Rows.Count);

            // Passing a parameter list makes the name run as a stored procedure; with p_precio 10
            // the seeded data yields two rows.
            DataSet dsCaros = oConexion.FillDataSet("sp_articulos", new List<DbParameter> { new MySqlParameter("p_precio", 10m) });
            Assert.Equal(2, dsCaros.Tables[0].Rows.Count);
            DataTable dtCaros = oConexion.FillDataTable("sp_articulos", new List<DbParameter> { new MySqlParameter("p_precio", 10m) });
            // Checks the order as well as the count: ids 2 then 3.
            Assert.Equal(new object[] { 2, 3 }, new object[] { dtCaros.Rows[0]["id"], dtCaros.Rows[1]["id"] });

            DbParameter[] aParametros = { new MySqlParameter("p_precio", 30m) };
            // The ref array overload gives the same kind of result; with p_precio 30 only the
            // Cuaderno row remains.
            DataTable dtUno = oConexion.FillDataTable("sp_articulos", ref aParametros);
            Assert.Equal("Cuaderno", ((DataRow)Assert.Single(dtUno.Rows))["nombre"]);
            // No log file after a run of successful calls shows that success writes nothing to the
            // log.
            Assert.False(File.Exists(sLog));
        }

        [Fact]
        public void ConsultaFallidaSeReportaYLaSiguienteLimpia()
        {
            // A failed query returns null instead of throwing, and sets ExceptionOcurr and
            // LastException on the instance.
            Assert.Null(oConexion.FillDataSet("SELECT * FROM no_existe"));
            Assert.Null(oConexion.FillDataTable("SELECT * FROM no_existe"));
            Assert.True(oConexion.ExceptionOcurr);
            Assert.NotNull(oConexion.LastException);
            // The log text includes the failing table name, so the report carries the provider's
            // message.
            Assert.Contains("no_existe", File.ReadAllText(sLog));
            // Without an Error reporter assigned, a failed query still returns null and sets
            // ExceptionOcurr.
            BgConexion oSinError = new BgConexion(oCadena.ConnectionString, oCadena.ProviderName, sLog);
            Assert.Null(oSinError.FillDataTable("SELECT * FROM no_existe"));
            Assert.True(oSinError.ExceptionOcurr);

            // A later successful call clears both the flag and the stored exception, so they
            // describe only the most recent call.
            Assert.NotNull(oConexion.FillDataTable("SELECT * FROM articulo"));
            Assert.False(oConexion.ExceptionOcurr);
            Assert.Null(oConexion.LastException);
        }

        [Fact]
        public void LeeRenglonesConElLector()
        {
            // Each reader leaves its connection open until CloseReaderAndConnection; the final
            // State check shows that it closes both.
            DbDataReader oLector = oConexion.ExecuteReader("SELECT id, nombre, precio FROM articulo WHERE id = 3");
            Assert.True(oLector.Read());
            // The typed getters read by column position: 0 is id, 1 nombre, 2 precio.
            Assert.Equal(3, oConexion.getSqlInt32(oLector, 0));
            Assert.Equal("Regla", oConexion.getSqlString(oLector, 1));
            Assert.Equal(12.75m, oConexion.getSqlDecimal(oLector, 2));
            oConexion.CloseReaderAndConnection(oLector);

            oLector = oConexion.ExecuteReader("sp_articulos", new List<DbParameter> { new MySqlParameter("p_precio", 30m) });
            Assert.True(oLector.Read());
            Assert.Equal(2, oConexion.getSqlInt32(oLector, 0));
            oConexion.CloseReaderAndConnection(oLector);

            DbParameter[] aParametros = { new MySqlParameter("p_precio", 13m) };
            // With p_precio 13 the procedure returns exactly one row, so the second Read is false.
            oLector = oConexion.ExecuteReader("sp_articulos", ref aParametros);
            Assert.True(oLector.Read());
            Assert.False(oLector.Read());
            oConexion.CloseReaderAndConnection(oLector);
            Assert.Equal(ConnectionState.Closed, oConexion.oConnection.State);
        }

        [Fact]
        public void ElLectorDaVacioYCeroParaNull()
        {
            // Each getter turns a database NULL into a default: an empty string, 0, or 0m.
            DbDataReader oLector = oConexion.ExecuteReader("SELECT NULL, NULL, NULL");
            Assert.True(oLector.Read());
            Assert.Equal("", oConexion.getSqlString(oLector, 0));
            Assert.Equal(0, oConexion.getSqlInt32(oLector, 1));
            Assert.Equal(0m, oConexion.getSqlDecimal(oLector, 2));
            oConexion.CloseReaderAndConnection(oLector);
        }

        [Fact]
        public void EjecutaSentenciasYProcedimientos()
        {
            // ExecuteCommand reports success as a bool, while ExecuteNonQuery returns the affected
            // row count, here 1.
            Assert.True(oConexion.ExecuteCommand("INSERT INTO articulo VALUES (100, 'Goma', 1.00)"));
            Assert.Equal(1, oConexion.ExecuteNonQuery("UPDATE articulo SET precio = 2 WHERE id = 100"));
            // A parameter list makes the call a stored procedure, the same as the ref array
            // overloads below it.
            Assert.True(oConexion.ExecuteCommand("sp_agrega_articulo", new List<DbParameter>
                { new MySqlParameter("p_id", 101), new MySqlParameter("p_nombre", "A"), new MySqlParameter("p_precio", 1m) }));
            DbParameter[] aParametros = { new MySqlParameter("p_id", 102), new MySqlParameter("p_nombre", "B"), new MySqlParameter("p_precio", 1m) };
            Assert.True(oConexion.ExecuteCommand("sp_agrega_articulo", ref aParametros));
            Assert.Equal(1, oConexion.ExecuteNonQuery("sp_agrega_articulo", new List<DbParameter>
                { new MySqlParameter("p_id", 103), new MySqlParameter("p_nombre", "C"), new MySqlParameter("p_precio", 1m) }));
            aParametros = new DbParameter[] { new MySqlParameter("p_id", 104), new MySqlParameter("p_nombre", "D"), new MySqlParameter("p_precio", 1m) };
            Assert.Equal(1, oConexion.ExecuteNonQuery("sp_agrega_articulo", ref aParametros));
            // Ids 100 through 104 were added, five rows, and the update left row 100 at price 2.
            Assert.Equal(5, Nuevos());
            Assert.Equal(2m, oConexion.FillDataTable("SELECT precio FROM articulo WHERE id = 100").Rows[0]["precio"]);
        }

        [Fact]
        public void SentenciaFallidaDaFalsoYMenosUno()
        {
            // On failure ExecuteCommand gives false and ExecuteNonQuery gives -1, neither throws,
            // and the instance flag records the error.
            Assert.False(oConexion.ExecuteCommand("INSERT INTO no_existe VALUES (1)"));
            Assert.Equal(-1, oConexion.ExecuteNonQuery("INSERT INTO no_existe VALUES (1)"));
            Assert.True(oConexion.ExceptionOcurr);
        }

        [Fact]
        public void LeeUnValor()
        {
            Assert.Equal(3, oConexion.ExecuteScalarInt("SELECT COUNT(*) FROM articulo"));
            Assert.Equal("Regla", oConexion.ExecuteScalarString("SELECT nombre FROM articulo WHERE id = 3"));
            // Scalars also work through procedures; the string version returns the count as text,
            // so 1 comes back as "1".
            Assert.Equal(2, oConexion.ExecuteScalarInt("sp_cuenta_articulos", new List<DbParameter> { new MySqlParameter("p_precio", 10m) }));
            Assert.Equal("1", oConexion.ExecuteScalarString("sp_cuenta_articulos", new List<DbParameter> { new MySqlParameter("p_precio", 30m) }));
        }

        [Fact]
        public void DaLosValoresDeSalidaDelProcedimiento()
        {
            Dictionary<string, string> dValores = oConexion.ExecuteCommandData("sp_total", new List<DbParameter>
            {
                new MySqlParameter("p_id", 2),
                new MySqlParameter("p_nombre", MySqlDbType.VarChar) { Direction = ParameterDirection.Output },
                new MySqlParameter("p_total", 3m) { Direction = ParameterDirection.InputOutput }
            });
            // Three parameters go in but two come back: p_id is input only and is left out of the
            // dictionary.
            Assert.Equal(2, dValores.Count);
            Assert.Equal("Cuaderno", dValores["p_nombre"]);
            // Values are strings, so the decimal is parsed before it is compared.
            Assert.Equal(96m, decimal.Parse(dValores["p_total"]));
        }

        [Fact]
        public void TransaccionConfirmadaGuardaLosCambios()
        {
            // The connection is opened explicitly before BeginTransaction, and closed only after
            // the commit.
            oConexion.OpenConnection();
            oConexion.BeginTransaction();
            Assert.True(oConexion.ExecuteTransactionCommand("INSERT INTO articulo VALUES (100, 'Goma', 1.00)"));
            Assert.True(oConexion.ExecuteTransactionCommand("INSERT INTO articulo (id) VALUES (@id)", new List<DbParameter> { new MySqlParameter("@id", 101) }));
            Assert.True(oConexion.ExecuteTransactionCommand("INSERT INTO articulo (id) VALUES (@id)", new List<DbParameter> { new MySqlParameter("@id", 102) }));
            Assert.True(oConexion.ExecuteTransactionNonQuery("UPDATE articulo SET precio = 9 WHERE id = 100"));
            // ExecuteTransactionNonQuery returns false when no row matches, here id -1, and not
            // only on an error.
            Assert.False(oConexion.ExecuteTransactionNonQuery("UPDATE articulo SET precio = 9 WHERE id = -1"));
            Assert.True(oConexion.ExecuteCommand("INSERT INTO articulo (id) VALUES (103)"));
            oConexion.CommitTransaction();
            oConexion.CloseConnection();
            // Four new rows, ids 100 to 103, remain after the commit, counting the one written
            // with plain ExecuteCommand.
            Assert.Equal(4, Nuevos());
        }

        [Fact]
        public void TransaccionRevertidaDejaLaTabla()
        {
            oConexion.OpenConnection();
            oConexion.BeginTransaction();
            // This procedure insert goes through ExecuteNonQuery, yet the zero count below shows
            // the rollback undid it along with the transaction command.
            Assert.Equal(1, oConexion.ExecuteNonQuery("sp_agrega_articulo", new List<DbParameter>
                { new MySqlParameter("p_id", 100), new MySqlParameter("p_nombre", "A"), new MySqlParameter("p_precio", 1m) }));
            Assert.True(oConexion.ExecuteTransactionCommand("INSERT INTO articulo (id) VALUES (101)"));
            oConexion.RollBackTransaction();
            oConexion.CloseConnection();
            Assert.Equal(0, Nuevos());
        }

        [Fact]
        public void RevisaSiHayRenglones()
        {
            // The second identical call checks that a query on the same instance can be repeated
            // with the same answer.
            Assert.True(oConexion.QueryWithRecords("SELECT * FROM articulo"));
            Assert.True(oConexion.QueryWithRecords("SELECT * FROM articulo"));
            Assert.False(oConexion.QueryWithRecords("SELECT * FROM articulo WHERE id = -1"));
            // QueryWithRecordsCounter reads the single count value and is true only when it is
            // above zero, with SQL text or a procedure.
            Assert.False(oConexion.QueryWithRecordsCounter("SELECT COUNT(*) FROM articulo WHERE id = -1"));
            Assert.True(oConexion.QueryWithRecordsCounter("SELECT COUNT(*) FROM articulo"));
            Assert.False(oConexion.QueryWithRecordsCounter("sp_cuenta_articulos", new List<DbParameter> { new MySqlParameter("p_precio", 100m) }));
            Assert.True(oConexion.QueryWithRecordsCounter("sp_cuenta_articulos", new List<DbParameter> { new MySqlParameter("p_precio", 10m) }));
            // The full count of three confirms the checks above changed nothing in the table.
            Assert.Equal(3, oConexion.FillDataTable("SELECT * FROM articulo").Rows.Count);
        }

        [Fact]
        public void ValidaQueElResultadoTengaRenglones()
        {
            DataTable dtTodos = oConexion.FillDataTable("SELECT * FROM articulo");
            DataTable dtVacia = oConexion.FillDataTable("SELECT * FROM articulo WHERE id = -1");
            Assert.True(oConexion.ValidateDataTable(dtTodos));
            Assert.False(oConexion.ValidateDataTable(dtVacia));
            // Both validators and EstaLleno return false for null, for an empty table, or, in the
            // DataSet case, for a set with no tables.
            Assert.False(oConexion.ValidateDataTable(null));
            Assert.True(oConexion.ValidateDataSet(oConexion.FillDataSet("SELECT * FROM articulo")));
            Assert.False(oConexion.ValidateDataSet(oConexion.FillDataSet("SELECT * FROM articulo WHERE id = -1")));
            Assert.False(oConexion.ValidateDataSet(new DataSet()));
            Assert.True(BGUtilidades.EstaLleno(dtTodos));
            Assert.False(BGUtilidades.EstaLleno(dtVacia));
            Assert.False(BGUtilidades.EstaLleno(null));
        }
    }
}
