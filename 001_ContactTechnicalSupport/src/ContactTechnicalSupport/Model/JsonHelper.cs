/*
 * Converts objects to and from JSON with DataContractJsonSerializer, using UTF-8 both ways; the
 * generic type argument, not the runtime type of the value, picks the contract.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace ContactTechnicalSupport.Model
{
    class JsonHelper
    {
        /// <summary>
        /// Writes into a memory stream and decodes its bytes as UTF-8; ToArray is read before
        /// Close.
        /// </summary>
        public static string JsonSerializer<T>(T t)
        {
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));
            MemoryStream ms = new MemoryStream();
            ds.WriteObject(ms, t);
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return jsonString;
        }

        public static T JsonDeserialize<T>(string jsonString)
        {
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));
            // Throws if the text is not valid JSON for T; a null string throws in GetBytes.
            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            T obj = (T)ds.ReadObject(ms);
            return obj;
        }

        /// <summary>
        /// Reads from the caller's stream and leaves it open; closing it is up to the caller.
        /// </summary>
        public static T JsonDeserialize<T>(Stream stream)
        {
            DataContractJsonSerializer ds = new DataContractJsonSerializer(typeof(T));

            T obj = (T)ds.ReadObject(stream);
            return obj;
        }
    }
}
