/*
 * Looks up entries in an XML configuration file with a forward-only reader, which skips the root
 * start tag and then scans every element below it in document order. LeerQueryXml returns the text
 * of a QUERY element that follows a TIPO element whose first attribute matches, flattened to one
 * line. ObtieneConfiguracion finds a TABLA element by its second attribute and collects the
 * following CAMPO elements, up to the count held in its third attribute, each as a dictionary of
 * its attributes. When nothing matches, the result is an empty string or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

namespace CydaTec
{
    public class BGXML
    {
        public static string LeerQueryXml(string inTipo,string inQuery, string RutaXml)
        {
            string sSQL=string.Empty;
            
            using (XmlTextReader leer = new XmlTextReader(RutaXml))
            {
                    // With no resolver, external resources referenced from the file are not
                    // fetched.
                    leer.XmlResolver = null;
                    leer.MoveToContent();
                    leer.ReadStartElement();
                    bool enobjeto = false;
                    while (leer.Read())
                    {
                        if (leer.NodeType == XmlNodeType.Element)
                        {
                            if(leer.Name=="TIPO")
                            {
                                // Attributes are picked by position, so the first attribute is
                                // compared whatever its name.
                                leer.MoveToAttribute(0);
                                if(leer.Value==inTipo)
                                {
                                   enobjeto=true;
                                }
                                else
                                   enobjeto=false;
                            }
                            else if (leer.Name == "QUERY")
                            {
                                if(enobjeto==true)
                                {
                                    leer.MoveToAttribute(0);
                                    if (leer.Value == inQuery)
                                    {
                                        // ReadString returns the element's text, which is the SQL
                                        // statement.
                                        sSQL = leer.ReadString();
                                        // Only the platform newline sequence and tabs are
                                        // replaced, so the SQL comes back on a single line.
                                        sSQL = sSQL.Replace(Environment.NewLine," ");
                                        sSQL = sSQL.Replace("\t", " ");
                                        // Later QUERY elements are ignored until another matching
                                        // TIPO appears; if one does, a later match overwrites
                                        // sSQL.
                                        enobjeto = false;
                                    }
                                }
                                
                            }
                        }
                    }
                    leer.Close();
                
            }

            return sSQL;
            
        }

        public static ArrayList ObtieneConfiguracion(string inTipoTabla, string RutaXml)
        {
            Dictionary<string, string> fila=null; 
            ArrayList dt = new ArrayList();
            
            using (XmlTextReader leer = new XmlTextReader(RutaXml))
            {
                    leer.XmlResolver = null;
                    leer.MoveToContent();
                    leer.ReadStartElement();
                    bool enobjeto = false;
                    int registros = 0;
                    while (leer.Read())
                    {
                        if (leer.NodeType == XmlNodeType.Element)
                        {
                            if(leer.Name=="TABLA")
                            {
                                // The second attribute holds the table type, and the third (read
                                // below) holds how many CAMPO rows belong to it.
                                leer.MoveToAttribute(1);
                                if(leer.Value==inTipoTabla)
                                {
                                   enobjeto=true;
                                   leer.MoveToAttribute(2);
                                   // int.Parse throws if the count attribute is not an integer.
                                   registros = int.Parse(leer.Value);
                                }
                            }
                            else if (leer.Name == "CAMPO")
                            {
                                if(enobjeto==true)
                                {
                                    // With a count of 2, the first two CAMPO elements are added
                                    // and the third switches collection off.
                                    if (registros > 0)
                                    {
                                        fila = new Dictionary<string, string>();
                                        // Each attribute name becomes a key, so a row's keys are
                                        // that CAMPO element's attribute names.
                                        for (int i = 0; i < leer.AttributeCount; i++)
                                        {
                                            leer.MoveToAttribute(i);
                                         fila.Add(leer.Name, leer.Value);
                                        }
                                        dt.Add(fila);
                                    }
                                    else
                                    {
                                        enobjeto = false;
                                    }
                                    registros--;
                                }
                                
                            }
                        }
                    }
                    leer.Close();
                
            }

            return dt;
            
        }

    }
}
