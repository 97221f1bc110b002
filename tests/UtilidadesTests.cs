/*
 * Tests for the XML and utility helpers. Each XML case writes its input to a unique temporary file
 * and deletes it afterwards. The other cases check date parsing and salted password hashing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using CydaTec;
using Xunit;

namespace Tests
{
    public class UtilidadesTests
    {
        /// <summary>
        /// Returns the path of a new temporary file holding the given XML; the caller deletes it.
        /// </summary>
        private static string Archivo(string sXml)
        {
            string sArchivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(sArchivo, sXml);
            return sArchivo;
        }

        [Fact]
        public void LeeLaConsultaDelTipoPedido()
        {
            string sArchivo = Archivo("<CONSULTAS><TIPO nombre=\"OTRO\"><QUERY nombre=\"Todos\">SELECT 1</QUERY></TIPO>"
                + "<TIPO nombre=\"ARTICULO\"><QUERY nombre=\"Uno\">SELECT 2</QUERY><QUERY nombre=\"Todos\">SELECT\t3</QUERY></TIPO></CONSULTAS>");
            // The tab inside the stored query comes back as a single space.
            Assert.Equal("SELECT 3", BGXML.LeerQueryXml("ARTICULO", "Todos", sArchivo));
            File.Delete(sArchivo);
        }

        [Fact]
        public void LeeLaConfiguracionDeLaTabla()
        {
            string sArchivo = Archivo("<TABLAS><TABLA nombre=\"a\" tipo=\"OTRA\" campos=\"1\"><CAMPO nombre=\"x\" /></TABLA>"
                + "<TABLA nombre=\"b\" tipo=\"CLIENTE\" campos=\"2\"><CAMPO nombre=\"id\" largo=\"4\" /><CAMPO nombre=\"nombre\" largo=\"50\" /></TABLA>"
                + "<TABLA nombre=\"c\" tipo=\"OTRA\" campos=\"1\"><CAMPO nombre=\"y\" /></TABLA></TABLAS>");
            // Returns one dictionary per CAMPO of the TABLA whose tipo matches, mapping each
            // attribute name to its value, in document order.
            ArrayList aCampos = BGXML.ObtieneConfiguracion("CLIENTE", sArchivo);
            Assert.Equal(2, aCampos.Count);
            Assert.Equal(new Dictionary<string, string> { { "nombre", "id" }, { "largo", "4" } }, aCampos[0]);
            Assert.Equal("nombre", ((Dictionary<string, string>)aCampos[1])["nombre"]);
            File.Delete(sArchivo);
        }

        [Fact]
        public void ConvierteFechasDiaMesAno()
        {
            // Text is read day first, then month, then year; an empty string gives the default
            // DateTime instead of an error.
            Assert.Equal(new DateTime(2026, 12, 25), BGUtilidades.AFechas("25/12/2026"));
            Assert.Equal(new DateTime(), BGUtilidades.AFechas(""));
            // AFechaHora parses the same way and adds the given hour, minute and second.
            Assert.Equal(new DateTime(2026, 3, 5, 13, 14, 15), BGUtilidades.AFechaHora("05/03/2026", 13, 14, 15));
        }

        [Fact]
        public void CreaSalYHashDeContrasena()
        {
            string sSal = BGUtilidades.CreateSalt(16);
            // The salt is Base64 text encoding exactly the requested number of random bytes.
            Assert.Equal(16, Convert.FromBase64String(sSal).Length);

            string sHash = BGUtilidades.CreatePasswordHash("clave", sSal);
            // The expected hash is SHA-1 over the UTF-8 bytes of password plus salt, as uppercase
            // hex with the dashes removed.
            string sEsperado = BitConverter.ToString(new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes("clave" + sSal))).Replace("-", "");
            Assert.Equal(sEsperado, sHash);
            Assert.Equal(sHash, BGUtilidades.CreatePasswordHash("clave", sSal));
            // Same inputs repeat the hash; a new salt changes it.
            Assert.NotEqual(sHash, BGUtilidades.CreatePasswordHash("clave", BGUtilidades.CreateSalt(16)));
        }
    }
}
