// Part of the survey server stand-in: the HTTP side, one handler per path the service clients call.
namespace SurveyServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using TordeRia.Nfield.Capi.Interviewing.Service.Client;

    /// <summary>
    /// Listens on http://127.0.0.1:&lt;port&gt;/. SignIn checks users.json and hands out a session
    /// cookie; every other path needs that cookie and answers for the signed-in user only.
    /// </summary>
    public sealed class SurveyServer : IDisposable
    {
        public const string SessionCookie = "SurveyServerSession";

        private static readonly string[] SurveyPaths =
        {
            "Surveys", "SurveySettings", "SurveyResponseCodes", "QuickCode", "InterviewerInstructionsFile", "WorkPackage", "SamplingPoints"
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, UserEntry> _sessions = new ConcurrentDictionary<string, UserEntry>();
        private readonly DataStore _data;

        public SurveyServer(int port, string dataFolder)
        {
            _data = new DataStore(dataFolder);
            BaseUrl = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; private set; }

        public string DataFolder => _data.Root;

        public void Start()
        {
            if (!Directory.Exists(_data.Root))
            {
                throw new DirectoryNotFoundException("No data folder " + _data.Root);
            }

            _listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }

            _listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            Reply reply;
            try
            {
                var segments = request.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
                reply = Route(request, segments);
            }
            catch (JsonException ex)
            {
                reply = Reply.Status(400, ex.Message);
            }
            catch (Exception ex)
            {
                reply = Reply.Status(500, ex.Message);
            }

            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, reply.StatusCode);
            try
            {
                response.StatusCode = reply.StatusCode;
                response.ContentType = reply.ContentType;
                if (reply.Cookie != null)
                {
                    response.Headers.Add("Set-Cookie", reply.Cookie);
                }

                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The client went away; nothing to answer.
                response.Abort();
            }
        }

        private Reply Route(HttpListenerRequest request, string[] s)
        {
            var get = request.HttpMethod == "GET";
            var post = request.HttpMethod == "POST";
            if (post && Is(s, "SignIn"))
            {
                return SignIn(JsonConvert.DeserializeObject<SignInModel>(ReadText(request)));
            }

            var cookie = request.Cookies[SessionCookie];
            if (cookie == null || !_sessions.TryGetValue(cookie.Value, out var user))
            {
                return Reply.Status(401, "Not signed in");
            }

            var domain = _data.FindDomain(user.DomainName, null);
            var query = request.QueryString;
            if (get && Is(s, "Surveys"))
            {
                return Reply.Json(AssignedSurveys(user).Select(id => SurveyInfo(id, domain)).ToList());
            }

            if (post && Is(s, "Surveys", "SignedData"))
            {
                return StoreInterviewResults(user, query["surveyId"], query["requestId"], ReadBody(request));
            }

            // Survey/{id}/... and the one-survey paths name the survey; it must be one of the user's.
            var surveyId = s.Length >= 2 && (string.Equals(s[0], "Survey", StringComparison.OrdinalIgnoreCase) ||
                s.Length == 2 && SurveyPaths.Contains(s[0], StringComparer.OrdinalIgnoreCase)) ? s[1] : null;
            if (surveyId != null && !AssignedSurveys(user).Contains(surveyId))
            {
                return Reply.Status(404, "No survey " + surveyId + " for this interviewer");
            }

            if (get && Is(s, "Surveys", null))
            {
                return Reply.Json(SurveyData(surveyId, domain));
            }

            if (get && Is(s, "SurveySettings", null))
            {
                return Reply.Json(Settings(surveyId));
            }

            if (get && Is(s, "SurveyResponseCodes", null))
            {
                return Reply.Json(_data.ReadArray("Surveys", surveyId, "responsecodes.json")
                    .Select(c => { c["SurveyId"] = surveyId; return c; }));
            }

            if (get && Is(s, "ResponseCodes"))
            {
                return Reply.Json(domain?.ResponseCodes ?? new ResponseCodeEntry[0]);
            }

            if (get && Is(s, "QuickCode", null))
            {
                return Reply.File(Path.Combine(_data.SurveyFolder(surveyId), "questionnaire.qck"));
            }

            if (get && Is(s, "InterviewerInstructionsFile", null))
            {
                return Reply.File(Path.Combine(_data.SurveyFolder(surveyId), "instructions.pdf"), "application/pdf");
            }

            if (get && Is(s, "WorkPackage", null))
            {
                var workPackage = _data.Read<JObject>("Surveys", surveyId, "workpackage.json") ?? new JObject();
                if (workPackage["quota"] is JObject quota)
                {
                    // The work package's quota counts the results of no sampling point.
                    AddCounts(quota, ReceivedResults(surveyId).Where(r => string.IsNullOrEmpty((string)r["SamplingPointId"])), SuccessfulCodes(surveyId, domain));
                }

                return Reply.Json(workPackage);
            }

            if (get && Is(s, "SamplingPoints", null))
            {
                return Reply.Json(SamplingPoints(surveyId, user, domain));
            }

            if (get && Is(s, "Survey", null, "SamplingPointImages"))
            {
                var ids = query.AllKeys.Where(k => k != null && k.StartsWith("samplingPointIds", StringComparison.Ordinal)).Select(k => query[k]);
                var folder = Path.Combine(_data.SurveyFolder(surveyId), "SamplingPointImages");
                return Reply.Bytes(DataStore.ZipFiles(ids.Select(id => _data.FindFile(folder, id)).Where(f => f != null).Distinct()), "application/zip");
            }

            if (get && Is(s, "Survey", null, "SamplingPoint", null, "ParaData", "GetAddresses"))
            {
                return Reply.Json(Addresses(surveyId, s[3]));
            }

            if (get && Is(s, "Survey", null, "Media", "List"))
            {
                return Reply.Json(MediaList(surveyId, request));
            }

            if (get && Is(s, "Survey", null, "Media", null))
            {
                return Reply.File(_data.PathOf("Surveys", surveyId, "Media", s[3]));
            }

            if (post && Is(s, "SyncStatus"))
            {
                return SyncStatus(user, null, query["syncType"], query["isSuccessful"]);
            }

            if (post && Is(s, "Survey", null, "SyncStatus", null))
            {
                return SyncStatus(user, surveyId, s[3], query["isSuccessful"]);
            }

            if (get && Is(s, "Templates"))
            {
                return Reply.Json(Templates(request));
            }

            if (get && Is(s, "Templates", null, "File"))
            {
                return ZipReply(_data.PathOf("Templates", s[1]));
            }

            if (get && Is(s, "DefaultTemplate"))
            {
                return ZipReply(_data.PathOf("DefaultTemplate"));
            }

            if (get && Is(s, "Themes", null))
            {
                return ZipReply(_data.PathOf("Themes", s[1]));
            }

            if (get && Is(s, "FeatureToggles"))
            {
                return Reply.Json(domain?.FeatureToggles ?? new string[0]);
            }

            if (get && Is(s, "ClientDbInfo", null))
            {
                return domain?.DatabaseKey == null ? Reply.Status(404, "No database key for the domain") : Reply.Json(domain.DatabaseKey);
            }

            if (get && Is(s, "SigningKey"))
            {
                return domain?.SigningKey == null ? Reply.Status(404, "No signing key for the domain") : Reply.Json(domain.SigningKey);
            }

            if (post && Is(s, "CapturedMedia"))
            {
                if (!AssignedSurveys(user).Contains(query["surveyId"]))
                {
                    return Reply.Status(404, "No survey " + query["surveyId"] + " for this interviewer");
                }

                _data.StoreUpload(ReadFile(request), "CapturedMedia", query["surveyId"], query["interviewId"], query["fileName"]);
                if (query["signature"] != null)
                {
                    _data.StoreUpload(Encoding.UTF8.GetBytes(query["signature"]), "CapturedMedia", query["surveyId"], query["interviewId"], query["fileName"] + ".signature");
                }

                return Reply.Status(200, string.Empty);
            }

            if (post && Is(s, "VaultedFiles"))
            {
                _data.StoreUpload(ReadFile(request), "VaultedFiles", user.DomainName, query["surveyId"], query["clientInterviewerId"], query["fileName"]);
                return Reply.Status(200, string.Empty);
            }

            if (post && Is(s, "UnexpectedErrorsLog"))
            {
                _data.StoreUpload(ReadFile(request), "UnexpectedErrorsLog", user.DomainName, query["clientInterviewerId"], query["fileName"]);
                return Reply.Status(200, string.Empty);
            }

            if (post && Is(s, "CapiClientLog"))
            {
                _data.StoreUpload(ReadFile(request), "CapiClientLog", user.DomainName, query["clientInterviewerId"], query["fileName"]);
                return Reply.Status(200, string.Empty);
            }

            if (post && Is(s, "RawClientDatabase"))
            {
                _data.StoreUpload(ReadFile(request), "RawClientDatabase", user.DomainName, user.UserName, (query["databaseId"] ?? "master") + ".db");
                return Reply.Status(200, string.Empty);
            }

            return Reply.Status(404, "No such path");
        }

        private Reply SignIn(SignInModel model)
        {
            var invalid = new SignInResult { Status = SignInStatus.InvalidCredentials };
            var domain = _data.FindDomain(model?.DomainName, model?.DomainId);
            var user = domain == null ? null : _data.Users.FirstOrDefault(u =>
                string.Equals(u.DomainName, domain.DomainName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(u.UserName, model.Username, StringComparison.OrdinalIgnoreCase));
            if (user == null || user.Password != model.Password)
            {
                return Reply.Json(invalid);
            }

            if (!domain.IsActive)
            {
                return Reply.Json(new SignInResult { Status = SignInStatus.DomainInactive });
            }

            if (Version.TryParse(domain.MinimumClientVersion, out var minimum) &&
                (!Version.TryParse(model.ClientVersion, out var version) || version < minimum))
            {
                return Reply.Json(new SignInResult { Status = SignInStatus.ClientTooOld });
            }

            var sessionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            _sessions[sessionId] = user;
            var defaultTemplate = _data.PathOf("DefaultTemplate");
            var zip = Directory.Exists(defaultTemplate) ? DataStore.ZipFolder(defaultTemplate) : null;
            var reply = Reply.Json(new SignInResult
            {
                Status = SignInStatus.Success,
                UserId = user.UserId,
                DomainId = domain.DomainId,
                SessionId = sessionId,
                InterviewerId = user.InterviewerId,
                IsSupervisor = user.IsSupervisor,
                DefaultTemplateHash = zip == null ? null : DataStore.Md5Of(zip),
                DefaultTemplateSize = zip?.Length ?? 0
            });
            reply.Cookie = SessionCookie + "=" + sessionId + "; Path=/; HttpOnly";
            return reply;
        }

        private IList<string> AssignedSurveys(UserEntry user)
        {
            return (user.Surveys ?? new string[0]).Where(id => Directory.Exists(_data.SurveyFolder(id))).ToList();
        }

        private JObject Survey(string surveyId)
        {
            return _data.Read<JObject>("Surveys", surveyId, "survey.json") ?? new JObject();
        }

        private IList<SurveySettingModel> Settings(string surveyId)
        {
            var settings = _data.Read<List<SurveySettingModel>>("Surveys", surveyId, "settings.json") ?? new List<SurveySettingModel>();
            // The package ETag the app stores with each interview, a whole number: the QuickCode's
            // write time, unless settings.json names one.
            if (!settings.Any(x => x.Setting == "SurveyPackageLiveETag"))
            {
                var quickCode = Path.Combine(_data.SurveyFolder(surveyId), "questionnaire.qck");
                settings.Add(new SurveySettingModel { Setting = "SurveyPackageLiveETag", Value = File.GetLastWriteTimeUtc(quickCode).Ticks.ToString(CultureInfo.InvariantCulture) });
            }

            settings.ForEach(setting => setting.SurveyId = surveyId);
            return settings;
        }

        private SurveyInfo SurveyInfo(string surveyId, DomainEntry domain)
        {
            var folder = _data.SurveyFolder(surveyId);
            var quickCode = FileFacts(Path.Combine(folder, "questionnaire.qck"));
            var instructions = FileFacts(Path.Combine(folder, "instructions.pdf"));
            return new SurveyInfo
            {
                SurveyId = surveyId,
                DomainId = domain?.DomainId,
                SurveyName = (string)Survey(surveyId)["SurveyName"] ?? surveyId,
                SurveyType = Settings(surveyId).FirstOrDefault(x => x.Setting == "SurveyType")?.Value,
                QuickCodeMD5 = quickCode.Item1,
                QuickCodeSize = quickCode.Item2,
                InterviewerInstructionsMD5 = instructions.Item1,
                InterviewerInstructionsSize = instructions.Item2
            };
        }

        private SurveyDataModel SurveyData(string surveyId, DomainEntry domain)
        {
            var info = SurveyInfo(surveyId, domain);
            var survey = Survey(surveyId);
            var translations = survey["Translations"]?.ToObject<List<SurveyTranslationModel>>() ?? new List<SurveyTranslationModel>();
            translations.ForEach(t => t.SurveyId = surveyId);
            return new SurveyDataModel
            {
                SurveyId = surveyId,
                DomainId = info.DomainId,
                SurveyName = info.SurveyName,
                QuotaTargetType = (string)survey["QuotaTargetType"],
                QuickCodeMD5 = info.QuickCodeMD5,
                QuickCodeSize = info.QuickCodeSize,
                InstructionsPdfMD5 = info.InterviewerInstructionsMD5,
                InterviewerInstructionsSize = info.InterviewerInstructionsSize,
                Translations = translations
            };
        }

        /// <summary>
        /// The sampling points of the survey as the interviewer's, with the image facts taken from
        /// the image files and the results received for each point added to its quota's counts.
        /// </summary>
        private JArray SamplingPoints(string surveyId, UserEntry user, DomainEntry domain)
        {
            var points = _data.ReadArray("Surveys", surveyId, "samplingpoints.json");
            var images = Path.Combine(_data.SurveyFolder(surveyId), "SamplingPointImages");
            var results = ReceivedResults(surveyId);
            var successfulCodes = SuccessfulCodes(surveyId, domain);
            foreach (var point in points.OfType<JObject>())
            {
                if (point["Quota"] is JObject quota)
                {
                    AddCounts(quota, results.Where(r => (string)r["SamplingPointId"] == (string)point["SamplingPointId"]), successfulCodes);
                }

                point["SurveyId"] = surveyId;
                point["InterviewerId"] = user.InterviewerId;
                point["AssignedInterviewerCount"] = _data.Users.Count(u => u.DomainName == user.DomainName && (u.Surveys ?? new string[0]).Contains(surveyId));
                var image = _data.FindFile(images, (string)point["SamplingPointId"]);
                if (image != null)
                {
                    var facts = FileFacts(image);
                    point["ImageName"] = Path.GetFileName(image);
                    point["ImageMD5"] = facts.Item1;
                    point["ImageSize"] = facts.Item2;
                }
            }

            return points;
        }

        /// <summary>
        /// The last result received for each interview of the survey, from the uploads stored
        /// below Uploads/InterviewResults (one file per request), test interviews left out.
        /// </summary>
        private IList<JObject> ReceivedResults(string surveyId)
        {
            var folder = _data.PathOf("Uploads", "InterviewResults", surveyId);
            return (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
                .OrderBy(File.GetLastWriteTimeUtc)
                .SelectMany(file => JArray.Parse(File.ReadAllText(file)).OfType<JObject>())
                .GroupBy(result => (string)result["InterviewId"])
                .Select(interview => interview.Last())
                .Where(result => (bool?)result["IsTest"] != true)
                .ToList();
        }

        /// <summary>
        /// The end reasons whose response code is marked IsSuccessful: the survey's code, or else
        /// the domain's code with that number.
        /// </summary>
        private ISet<int> SuccessfulCodes(string surveyId, DomainEntry domain)
        {
            var codes = (domain?.ResponseCodes ?? new ResponseCodeEntry[0]).ToDictionary(c => c.Code, c => c.IsSuccessful);
            foreach (var code in _data.ReadArray("Surveys", surveyId, "responsecodes.json"))
            {
                codes[(int)code["ResponseCode"]] = (bool?)code["IsSuccessful"] == true;
            }

            return new HashSet<int>(codes.Where(c => c.Value).Select(c => c.Key));
        }

        /// <summary>
        /// Adds results to a quota tree: a successful one adds one to the successfulCount of each
        /// level its QuotaLevels (a JSON array of level ids) names, as the app counts it locally; a
        /// final unsuccessful one adds one to the root's unsuccessfulCount.
        /// </summary>
        private static void AddCounts(JObject quota, IEnumerable<JObject> results, ISet<int> successfulCodes)
        {
            foreach (var result in results)
            {
                if (successfulCodes.Contains((int?)result["Reason"] ?? 0))
                {
                    var levelIds = (string)result["QuotaLevels"];
                    foreach (var id in string.IsNullOrEmpty(levelIds) ? new string[0] : JArray.Parse(levelIds).Select(x => (string)x))
                    {
                        var level = Levels(quota).FirstOrDefault(l => (string)l["id"] == id);
                        if (level != null)
                        {
                            level["successfulCount"] = ((int?)level["successfulCount"] ?? 0) + 1;
                        }
                    }
                }
                else if ((bool?)result["IsIntermediate"] != true)
                {
                    quota["unsuccessfulCount"] = ((int?)quota["unsuccessfulCount"] ?? 0) + 1;
                }
            }
        }

        /// <summary>
        /// The level and the levels below it, depth first.
        /// </summary>
        private static IEnumerable<JObject> Levels(JObject level)
        {
            return new[] { level }.Concat((level["attributes"] as JArray ?? new JArray())
                .SelectMany(attribute => (attribute["levels"] as JArray ?? new JArray()).OfType<JObject>().SelectMany(Levels)));
        }

        private JArray Addresses(string surveyId, string samplingPointId)
        {
            var addresses = _data.ReadArray("Surveys", surveyId, "Addresses", samplingPointId + ".json");
            foreach (var address in addresses.OfType<JObject>())
            {
                address["SurveyId"] = surveyId;
                address["SamplingPointId"] = samplingPointId;
                foreach (var contact in (address["Contacts"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    contact["SurveyId"] = surveyId;
                    contact["SamplingPointId"] = samplingPointId;
                    contact["AddressId"] = address["AddressId"];
                }
            }

            return addresses;
        }

        private IList<SurveyMediaFileModel> MediaList(string surveyId, HttpListenerRequest request)
        {
            var folder = _data.PathOf("Surveys", surveyId, "Media");
            return (Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>())
                .Select(file =>
                {
                    var facts = FileFacts(file);
                    return new SurveyMediaFileModel
                    {
                        FileName = Path.GetFileName(file),
                        ContentMD5 = facts.Item1,
                        FileSize = facts.Item2,
                        SharedAccessUrl = UrlOf(request, "Survey", surveyId, "Media", Path.GetFileName(file))
                    };
                }).ToList();
        }

        /// <summary>
        /// templates.json names the templates and their themes; the hashes and sizes are those of
        /// the zips of their folders.
        /// </summary>
        private IList<TemplateInfo> Templates(HttpListenerRequest request)
        {
            var templates = _data.Read<List<TemplateInfo>>("templates.json") ?? new List<TemplateInfo>();
            foreach (var template in templates)
            {
                var zip = ZipOf(_data.PathOf("Templates", template.TemplateId));
                template.ContentMD5 = zip == null ? null : DataStore.Md5Of(zip);
                template.FileSize = zip?.Length ?? 0;
                template.SharedAccessUrl = UrlOf(request, "Templates", template.TemplateId, "File");
                foreach (var theme in template.Themes ?? new List<ThemeInfo>())
                {
                    var themeZip = ZipOf(_data.PathOf("Themes", theme.ThemeId));
                    theme.TemplateId = template.TemplateId;
                    theme.ContentMD5 = themeZip == null ? null : DataStore.Md5Of(themeZip);
                    theme.FileSize = themeZip?.Length ?? 0;
                    theme.SharedAccessUrl = UrlOf(request, "Themes", theme.ThemeId);
                }
            }

            return templates;
        }

        private Reply StoreInterviewResults(UserEntry user, string surveyId, string requestId, byte[] body)
        {
            if (string.IsNullOrEmpty(surveyId) || !AssignedSurveys(user).Contains(surveyId))
            {
                return Reply.Status(404, "No survey " + surveyId + " for this interviewer");
            }

            var results = JArray.Parse(Encoding.UTF8.GetString(body));
            // One file per request id: a repeated upload replaces the earlier one.
            _data.StoreUpload(body, "InterviewResults", surveyId, (requestId ?? Guid.NewGuid().ToString("N")) + ".json");
            return Reply.Json(new JObject { ["Received"] = results.Count });
        }

        private Reply SyncStatus(UserEntry user, string surveyId, string syncType, string isSuccessful)
        {
            if (!Enum.TryParse<SyncType>(syncType, out var type) || !bool.TryParse(isSuccessful, out var successful))
            {
                return Reply.Status(400, "syncType and isSuccessful are required");
            }

            _data.AppendLine(
                JsonConvert.SerializeObject(new { Time = DateTime.UtcNow, user.DomainName, user.UserName, SurveyId = surveyId, SyncType = type.ToString(), IsSuccessful = successful }),
                "SyncStatus.log");
            return Reply.Json(new JObject());
        }

        private Reply ZipReply(string folder)
        {
            var zip = ZipOf(folder);
            return zip == null ? Reply.Status(404, "No such file") : Reply.Bytes(zip, "application/zip");
        }

        private static byte[] ZipOf(string folder)
        {
            return Directory.Exists(folder) ? DataStore.ZipFolder(folder) : null;
        }

        private static Tuple<string, long> FileFacts(string file)
        {
            if (!File.Exists(file))
            {
                return Tuple.Create<string, long>(null, 0);
            }

            var bytes = File.ReadAllBytes(file);
            return Tuple.Create(DataStore.Md5Of(bytes), (long)bytes.Length);
        }

        private static string UrlOf(HttpListenerRequest request, params string[] segments)
        {
            return request.Url.GetLeftPart(UriPartial.Authority) + "/" + string.Join("/", segments.Select(Uri.EscapeDataString));
        }

        /// <summary>
        /// True when the path has exactly these segments; a null stands for any one segment.
        /// </summary>
        private static bool Is(string[] segments, params string[] pattern)
        {
            return segments.Length == pattern.Length &&
                pattern.Select((p, i) => p == null || string.Equals(p, segments[i], StringComparison.OrdinalIgnoreCase)).All(x => x);
        }

        private static byte[] ReadBody(HttpListenerRequest request)
        {
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                return body.ToArray();
            }
        }

        private static string ReadText(HttpListenerRequest request)
        {
            return Encoding.UTF8.GetString(ReadBody(request));
        }

        /// <summary>
        /// The content of the first part of a multipart/form-data body; any other body as is.
        /// </summary>
        private static byte[] ReadFile(HttpListenerRequest request)
        {
            var body = ReadBody(request);
            var contentType = request.ContentType ?? string.Empty;
            var marker = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (!contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) || marker < 0)
            {
                return body;
            }

            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(marker + 9).Split(';')[0].Trim().Trim('"'));
            var start = IndexOf(body, boundary, 0);
            var headersEnd = start < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            var end = headersEnd < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n").Concat(boundary).ToArray(), headersEnd + 4);
            if (end < 0)
            {
                throw new JsonReaderException("Malformed multipart body");
            }

            return body.Skip(headersEnd + 4).Take(end - headersEnd - 4).ToArray();
        }

        private static int IndexOf(byte[] data, byte[] value, int from)
        {
            return data.AsSpan(from).IndexOf(value) is var i && i >= 0 ? i + from : -1;
        }

        private sealed class Reply
        {
            public int StatusCode { get; set; } = 200;
            public string ContentType { get; set; } = "application/json";
            public byte[] Body { get; set; } = new byte[0];
            public string Cookie { get; set; }

            public static Reply Json(object value) => new Reply { Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)) };

            public static Reply Bytes(byte[] body, string contentType) => new Reply { Body = body, ContentType = contentType };

            public static Reply File(string path, string contentType = "application/octet-stream")
            {
                return System.IO.File.Exists(path) ? Bytes(System.IO.File.ReadAllBytes(path), contentType) : Status(404, "No such file");
            }

            public static Reply Status(int statusCode, string message) => new Reply { StatusCode = statusCode, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(message) };
        }
    }
}
