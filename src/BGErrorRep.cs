using System;
using System.IO;

namespace CydaTec
{
    /// <summary>
    /// Clase Utilizada para generar la bitacora de los errores presentados en el momento de la importacion
    /// Se guarda un archivo TXT en el mismo lugar del programa
    /// </summary>
    public class BGErrorRep
    {
        /// <summary>
        /// Metodo para agregar errores a la bitacora
        /// </summary>
        /// <param name="ex">El error presentado</param>
        /// <param name="saMensaje">Si existe mas info agregar aqui</param>
        /// <param name="sArchivo">Nombre del archivo donde se guardara la bitacora</param>
        public void Agregar(Exception ex, string saMensaje,string sArchivo)
        {
            StreamWriter sw;
            // A missing file is created; an existing one keeps its earlier entries and the new
            // entry is added at the end.
            if (!File.Exists(sArchivo))
            {
                sw = File.CreateText(sArchivo);
            }
            else
            {
                sw = File.AppendText(sArchivo);
            }
            // Each entry is one tab-separated line with the time, source, message and extra text,
            // followed by the stack trace.
            sw.WriteLine(String.Format("{0:dd/MM/yyyy HH:mm:ss}\t{1}\t{2}\t{3}\n(STACK TRACE : {4} )", DateTime.Now, ex.Source, ex.Message, saMensaje,ex.StackTrace));
            sw.Close();

        }
    }
}
