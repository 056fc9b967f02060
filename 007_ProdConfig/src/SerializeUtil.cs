using System.Web.Script.Serialization;

namespace ProductConfig
{
    /// <summary>JSON text to and from objects.</summary>
    static class SerializeUtil
    {
        public static string Serialize<T>(T value)
        {
            // Each call uses a new JavaScriptSerializer with its default limits.
            return new JavaScriptSerializer().Serialize(value);
        }

        public static T Deserialize<T>(string json)
        {
            // Malformed JSON makes this throw.
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
