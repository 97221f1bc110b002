/*
 * Converts strings to dates and builds salts and password hashes for the import code. The date
 * helpers cut a fixed "dd?MM?...yyyy" layout out of the string by position instead of parsing it
 * with a culture. CreateSalt and CreatePasswordHash are meant to be used together: the salt
 * returned by the first is appended to the password before the second hashes it.
 */
using System;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Web.Security;

namespace CydaTec
{
    public class BGUtilidades
    {

        /// <summary>
        /// Muestra si un objeto DataTable tiene datos o es null
        /// </summary>
        /// <returns>true si hay datos</returns>
        /// <returns>false si no hay datos</returns>
        public static bool EstaLleno(DataTable dtDatos)
        {
            bool lbRegresa = false;

            // Returns true only when the table is not null and has at least one row.
            if (dtDatos!=null)
            {
                if(dtDatos.Rows.Count==0)
                    lbRegresa = false;
                else
                    lbRegresa = true;
            }
            else
                lbRegresa = false;

            return lbRegresa;
            
        }

        public static DateTime AFechas(string sFecha)
        {
            DateTime dtRegresa;
            // A null or empty string yields the default DateTime (01/01/0001) rather than
            // throwing.
            if(!string.IsNullOrEmpty(sFecha))
            {
                // Day comes from characters 0–1, month from 3–4 and year from the last four, so
                // "05/11/2024" gives 5 November 2024.
                string sDia = sFecha.Substring(0, 2);
                string sMes = sFecha.Substring(3, 2);
                string sAño = sFecha.Substring(sFecha.Length - 4, 4);
                
                dtRegresa =new DateTime(int.Parse(sAño),int.Parse(sMes),int.Parse(sDia));

            }
            else
            {
                dtRegresa = new DateTime();
            }
            return dtRegresa;
        }

        public static DateTime AFechaHora(string sFecha,int iHora,int iMinuto ,int iSegundo )
        {
            DateTime dtRegresa;

            // Same positional split as AFechas, but with no empty check, followed by the given
            // time of day.
            string sDia = sFecha.Substring(0, 2);
            string sMes = sFecha.Substring(3, 2);
            string sAño = sFecha.Substring(sFecha.Length - 4, 4);

            dtRegresa = new DateTime(int.Parse(sAño), int.Parse(sMes), int.Parse(sDia),iHora,iMinuto,iSegundo);

            return dtRegresa;
        }

        public static string CreateSalt(int size) {
            // Returns a Base64 string of size random bytes; size 16 gives a 24-character string.
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] buff = new byte[size];
            rng.GetBytes(buff);
            return Convert.ToBase64String(buff);
        }
        public static string CreatePasswordHash(string password, string salt) {
            // The salt is appended after the password, so the same salt must be passed again to
            // reproduce a stored hash.
            string saltAndPwd = password + salt;
            string hashedPwd = FormsAuthentication.HashPasswordForStoringInConfigFile(saltAndPwd, "sha1");
            return hashedPwd;
        }
    }
}
