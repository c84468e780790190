namespace Nfield.Capi.Client.Core.Repositories
{
    using System;
    using System.IO;

    using global::Android.App;

    using Java.IO;

    using TordeRia;
    using TordeRia.DependencyInjection;

    using Serilog;

    /// <summary>
    /// This repository is used to retrieve files form the application assets.
    /// </summary>
    [Binding(typeof(IStaticAppContentRepository), Behavior = BindingBehavior.Singleton)]
    public class AssetsRepository : IStaticAppContentRepository
    {
        private readonly ILogger _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetsRepository"/> class.
        /// </summary>
        /// <param name="log">
        /// The log.
        /// </param>
        public AssetsRepository(ILogger log)
        {
            Ensure.ArgumentNotNull(log, "log");
            _log = log.ForContext(GetType());
        }

        /// <summary>
        /// The get file.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <returns>
        /// The <see cref="Stream"/>.
        /// </returns>
        public Stream GetFile(string filePath)
        {
            Ensure.ArgumentNotNull(filePath, "filePath");

            var assets = Application.Context.Assets;

            try
            {
                _log.Debug("Getting asset: '{0}'", filePath);
                // The caller owns the returned stream and must dispose it.
                return assets.Open(filePath);
            }
            catch (Java.IO.FileNotFoundException exception)
            {
                // Missing files with these translation names are not logged as errors, so their
                // absence is treated as routine; every other missing asset is logged.
                var logErrorMessage = !filePath.EndsWith("translations-mozil.json", StringComparison.OrdinalIgnoreCase)
                                      && !filePath.EndsWith("translations-mo.json", StringComparison.OrdinalIgnoreCase)
                                      && !filePath.EndsWith("translations-en.json", StringComparison.OrdinalIgnoreCase)
                                      && !filePath.EndsWith("translations-en-us.json", StringComparison.OrdinalIgnoreCase);

                if (logErrorMessage)
                {
                    _log.Error("Failed getting asset '{0}' with error '{1}'", filePath, exception.Message);        
                }
                
                // The Java exception is rethrown as the .NET FileNotFoundException, carrying the
                // path, so callers need no Java types; the exception is still thrown even when
                // logging is skipped.
                throw new System.IO.FileNotFoundException(exception.Message, filePath);
            }
        }

        /// <summary>
        /// The get file contents.
        /// </summary>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetFileContents(string filePath)
        {
            // Disposing the reader also closes the asset stream from GetFile.
            using (var assetStreamReader = new StreamReader(GetFile(filePath)))
            {
                return assetStreamReader.ReadToEnd();
            }
        }
    }
}
