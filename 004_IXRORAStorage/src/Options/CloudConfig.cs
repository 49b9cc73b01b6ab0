using Microsoft.Extensions.Configuration;
using System;
using System.ComponentModel.DataAnnotations;

namespace IXRORA.Storage.Options
{
    /// <summary>
    /// Represents the cloud configuration containing API settings for different environments.
    /// </summary>
    public class CloudConfig
    {
        /// <summary>
        /// Gets the dev environment configuration.
        /// </summary>
        [ConfigurationKeyName("dev")]
        public required CloudEnvironment Dev { get; set; }

        /// <summary>
        /// Gets the int environment configuration.
        /// </summary>
        [ConfigurationKeyName("int")]
        public required CloudEnvironment Int { get; set; }

        /// <summary>
        /// Gets the tst environment configuration.
        /// </summary>
        [ConfigurationKeyName("tst")]
        public required CloudEnvironment Tst { get; set; }

        /// <summary>
        /// Gets the prd environment configuration.
        /// </summary>
        [ConfigurationKeyName("prd")]
        public required CloudEnvironment Prd { get; set; }

        /// <summary>
        /// Gets the cloud environment configuration based on the environment string.
        /// </summary>
        /// <param name="environment">The environment string (dev, int, tst, prd).</param>
        /// <returns>The cloud environment configuration.</returns>
        public CloudEnvironment GetCloudEnvironmentConfig(string environment)
        {
            // Only the exact lowercase keys match. Any other value, including a different casing,
            // throws.
            return environment switch
            {
                "dev" => Dev,
                "int" => Int,
                "tst" => Tst,
                "prd" => Prd,
                _ => throw new ArgumentException("Environment not supported")
            };
        }

        /// <summary>
        /// Represents the cloud environment configuration.
        /// </summary>
        /// <param name="ApimHostName">The APIM host name.</param>
        /// <param name="SubscriptionKey">The subscription key.</param>
        /// <param name="InstallerAppApiPath">The installer app API path.</param>
        public class CloudEnvironment
        {
            /// <summary>
            /// Required members must be set when the object is created, but any values that are set
            /// pass through unchecked.
            /// </summary>
            public required string ApimHostName { get; set; }
            public required string SubscriptionKey { get; set; }
            public required string InstallerAppApiPath { get; set; }
        }
    }
}
