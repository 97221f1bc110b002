using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using CydaTec;
using MySqlConnector;

namespace Ejemplo
{
    class Program
    {
        static void Main()
        {
            ConnectionStringSettings oCadena = ConfigurationManager.ConnectionStrings["BackEnd"];
            BgConexion oConexion = new BgConexion(oCadena.ConnectionString, oCadena.ProviderName, "ejemplo.log");
            oConexion.Error = new BGErrorRep();

            string sSQL = BGXML.LeerQueryXml("ARTICULO", "Todos", "consultas.xml");
            DataTable dtArticulos = oConexion.FillDataTable(sSQL);
            foreach (DataRow oFila in dtArticulos.Rows)
                Console.WriteLine("{0}\t{1}\t{2}", oFila["id"], oFila["nombre"], oFila["precio"]);

            List<DbParameter> oParametros = new List<DbParameter>
            {
                new MySqlParameter("p_id", 2),
                new MySqlParameter("p_nombre", MySqlDbType.VarChar) { Direction = ParameterDirection.Output },
                new MySqlParameter("p_total", 3m) { Direction = ParameterDirection.InputOutput }
            };
            // ExecuteCommandData returns only the output and input-output parameters, by name and
            // as strings, so p_id does not appear in the loop.
            foreach (KeyValuePair<string, string> oValor in oConexion.ExecuteCommandData("sp_total", oParametros))
                Console.WriteLine("{0} = {1}", oValor.Key, oValor.Value);
        }
    }
}
