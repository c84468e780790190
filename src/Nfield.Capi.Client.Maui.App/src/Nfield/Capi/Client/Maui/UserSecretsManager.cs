/*
 * Loads a JSON document embedded in this assembly as a manifest resource once, when the static
 * Settings property is first read, and serves values from it by a colon-separated path through the
 * indexer. Without the resource an empty object is used, so every lookup returns an empty string.
 * The logger is resolved during construction if a resolver exists and only records a missing
 * resource or a missing or empty value.
 */
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TordeRia.DependencyInjection;
using Serilog;

namespace Nfield.Capi.Client.Maui
{
    public class UserSecretsManager
    {
        // Singleton

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static UserSecretsManager _instance;

        /// <summary>
        /// Singleton settings instance
        /// </summary>
        public static UserSecretsManager Settings => _instance ?? (_instance = new UserSecretsManager());

        // Instance

        private readonly JObject _secrets;
        private readonly ILogger _logger;

        // Const

        private const string Namespace = "Nfield.Capi.Client.Maui";
        private const string UserSecretsFileName = "secrets.json";

        private UserSecretsManager()
        {
            // Read user secrets file
            var assembly = typeof(UserSecretsManager).GetTypeInfo().Assembly;

            // The resource name is the namespace and file name joined by a dot;
            // GetManifestResourceStream returns null when no resource has that name.
            var stream = assembly.GetManifestResourceStream($"{Namespace}.{UserSecretsFileName}");

            _logger = DependencyResolverProvider.Current?.Resolve<ILogger>();

            // Notice the stream might be empty
            if (stream == null)
            {
                _logger?.Error("The manifest does not contains any secrets.");
                _secrets = new JObject();
            }
            else
            {
                using var reader = new StreamReader(stream);

                var contents = reader.ReadToEnd();
                _secrets = JObject.Parse(contents);
            }
        }

        public string this[string secretName]
        {
            get
            {
                // A null name gives an empty array and an empty result; a path such as "Api:Key"
                // becomes two names and reads _secrets["Api"]["Key"], and any missing level makes
                // obj null, so the result is empty.
                var names = secretName?.Split(':') ?? Array.Empty<string>();
                if (names.Length < 1) return string.Empty;

                JToken obj = _secrets[names[0]];
                for (int i = 1; i < names.Length; i++)
                    obj = obj?[names[i]];

                var secret = obj?.ToString() ?? string.Empty;
                if (string.IsNullOrEmpty(secret))
                {
                    _logger?.Error("No secret with name " + secretName + " has been found.");
                }

                return secret;
            }
        }


    }
}
