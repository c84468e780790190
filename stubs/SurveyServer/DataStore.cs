// Part of the survey server stand-in: reads the data folder and stores uploads into it.
namespace SurveyServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Security.Cryptography;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    /// <summary>
    /// An interviewer of users.json.
    /// </summary>
    public class UserEntry
    {
        public string DomainName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserId { get; set; }
        public string InterviewerId { get; set; }
        public bool IsSupervisor { get; set; }
        public string[] Surveys { get; set; } = new string[0];
    }

    /// <summary>
    /// A domain of domains.json, with the keys and lists it hands to its users.
    /// </summary>
    public class DomainEntry
    {
        public string DomainName { get; set; }
        public string DomainId { get; set; }
        public bool IsActive { get; set; } = true;
        public string MinimumClientVersion { get; set; }
        /// <summary>The domain database key, 64 hex digits.</summary>
        public string DatabaseKey { get; set; }
        /// <summary>The signing key, base64.</summary>
        public string SigningKey { get; set; }
        public string[] FeatureToggles { get; set; } = new string[0];
        public ResponseCodeEntry[] ResponseCodes { get; set; } = new ResponseCodeEntry[0];
    }

    /// <summary>
    /// A response code of domains.json; IsSuccessful marks the end reason of a successful
    /// interview, which the server counts (responsecodes.json of a survey may mark its codes too).
    /// </summary>
    public class ResponseCodeEntry : ResponseCodeModel
    {
        public bool IsSuccessful { get; set; }
    }

    /// <summary>
    /// Layout: users.json, domains.json, templates.json, DefaultTemplate/, Templates/&lt;id&gt;/,
    /// Themes/&lt;id&gt;/, Surveys/&lt;surveyId&gt;/ (survey.json, settings.json, responsecodes.json,
    /// workpackage.json, samplingpoints.json, questionnaire.qck, instructions.pdf, Media/,
    /// SamplingPointImages/, Addresses/&lt;samplingPointId&gt;.json); uploads go below Uploads/.
    /// Every file is read at each request, so edits show at once.
    /// </summary>
    public class DataStore
    {
        private static readonly DateTimeOffset ZipEntryTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        private readonly object _appendLock = new object();

        public DataStore(string root)
        {
            Root = Path.GetFullPath(root);
        }

        public string Root { get; private set; }

        public IList<UserEntry> Users => Read<List<UserEntry>>("users.json") ?? new List<UserEntry>();

        public IList<DomainEntry> Domains => Read<List<DomainEntry>>("domains.json") ?? new List<DomainEntry>();

        public DomainEntry FindDomain(string domainName, string domainId)
        {
            return Domains.FirstOrDefault(d => string.Equals(d.DomainName, domainName, StringComparison.OrdinalIgnoreCase))
                ?? Domains.FirstOrDefault(d => domainId != null && d.DomainId == domainId);
        }

        public T Read<T>(params string[] path) where T : class
        {
            var file = PathOf(path);
            return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : null;
        }

        public string PathOf(params string[] path)
        {
            // Every name taken from a request is cut to its last part, so no request reaches
            // outside the data folder.
            return Path.Combine(new[] { Root }.Concat(path.Select(SafeName)).ToArray());
        }

        private static string SafeName(string name)
        {
            name = Path.GetFileName(name ?? string.Empty);
            return name.Length == 0 || name == "." || name == ".." ? "_" : name;
        }

        public string SurveyFolder(string surveyId) => PathOf("Surveys", surveyId);

        /// <summary>
        /// The first file of the folder whose name without extension is the given one.
        /// </summary>
        public string FindFile(string folder, string nameWithoutExtension)
        {
            return Directory.Exists(folder)
                ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                    .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(nameWithoutExtension))
                : null;
        }

        public static string Md5Of(byte[] data)
        {
            return Convert.ToBase64String(MD5.HashData(data));
        }

        /// <summary>
        /// The folder's files as a zip. Entries are sorted and carry one fixed time, so the same
        /// files give the same bytes and the same MD5.
        /// </summary>
        public static byte[] ZipFolder(string folder)
        {
            using (var result = new MemoryStream())
            {
                using (var zip = new ZipArchive(result, ZipArchiveMode.Create, true))
                {
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var entry = zip.CreateEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'));
                        entry.LastWriteTime = ZipEntryTime;
                        using (var target = entry.Open())
                        using (var source = File.OpenRead(file))
                        {
                            source.CopyTo(target);
                        }
                    }
                }

                return result.ToArray();
            }
        }

        public static byte[] ZipFiles(IEnumerable<string> files)
        {
            using (var result = new MemoryStream())
            {
                using (var zip = new ZipArchive(result, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files)
                    {
                        var entry = zip.CreateEntry(Path.GetFileName(file));
                        entry.LastWriteTime = ZipEntryTime;
                        using (var target = entry.Open())
                        {
                            target.Write(File.ReadAllBytes(file));
                        }
                    }
                }

                return result.ToArray();
            }
        }

        /// <summary>
        /// Writes an upload below Uploads/, creating the folders on the way, and returns its path.
        /// </summary>
        public string StoreUpload(byte[] content, params string[] path)
        {
            var file = PathOf(new[] { "Uploads" }.Concat(path).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);
            return file;
        }

        public void AppendLine(string line, params string[] path)
        {
            var file = PathOf(new[] { "Uploads" }.Concat(path).ToArray());
            lock (_appendLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }

        public JArray ReadArray(params string[] path)
        {
            var file = PathOf(path);
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }
    }
}
