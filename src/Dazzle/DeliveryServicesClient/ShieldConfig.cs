using System;
using System.IO;
using Dazzle.Logger;
using Newtonsoft.Json.Linq;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Reads the administrator's policy file: a JSON object whose top-level properties are the
    /// settings (CLMetaData, OverrideConfig, dsAuthToken).
    /// </summary>
    public static class ShieldConfig
    {
        /// <summary>
        /// Where the policy file is looked for. The host may point it elsewhere before use.
        /// </summary>
        public static string PolicyFilePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dazzle", "ShieldConfig.json");

        public static bool IsPolicyFilePresent()
        {
            return File.Exists(PolicyFilePath);
        }

        /// <summary>
        /// The setting converted to T, or default(T) when the file, the setting or a readable
        /// value is missing. The file is read on every call, so edits apply at once.
        /// </summary>
        public static T GetConfigValue<T>(string key)
        {
            if (!IsPolicyFilePresent())
            {
                return default(T);
            }

            try
            {
                var value = JObject.Parse(File.ReadAllText(PolicyFilePath))[key];
                return value == null ? default(T) : value.ToObject<T>();
            }
            catch (Exception ex)
            {
                Tracer.Misc.Error(ex, "Cannot read {0} from policy file {1}", key, PolicyFilePath);
                return default(T);
            }
        }
    }
}
