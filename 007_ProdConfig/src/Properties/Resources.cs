using System.IO;

namespace ProductConfig.Properties
{
    /// <summary>The program's embedded resources.</summary>
    static class Resources
    {
        /// <summary>RegionCodeMappings.xml: Country elements with Code, Region and RegionCodes.</summary>
        internal static string RegionCodeMappings
        {
            get
            {
                using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("ProductConfig.Properties.RegionCodeMappings.xml")))
                    return reader.ReadToEnd();
            }
        }
    }
}
