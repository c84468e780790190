/*
 * Builds one AutoMapper IMapper that converts stored database models to client and service models
 * and back, with a map in each direction for every pair. The constructor stores the JSON
 * converter, then builds a configuration that registers the master database maps (domains and
 * users) followed by the domain database maps. Most pairs copy members by matching name. Explicit
 * rules rename fields, pass dates through ToUtcDatetime, and turn JSON text columns into JSON
 * objects and back. The address and sampling point rules read the instance's JSON converter each
 * time a mapping runs, so those helpers are instance methods while the others are static.
 */
namespace Nfield.Capi.Client.Core.Mappers
{
    using Newtonsoft.Json.Linq;
    using AutoMapper;
    using Nfield.Capi.Client.Core.ClientData;
    using TordeRia;
    using TordeRia.Utilities;
    using TordeRia.Json;
    using TordeRia.Nfield.Capi.Interviewing.Service.Client;
    using TordeRia.Nfield.Models;
    using InterviewResult = TordeRia.Nfield.Models.InterviewResult;
    using TordeRia.DependencyInjection;

    using DomainDatabaseModels = Nfield.Capi.Client.Core.DomainDatabase.Models;
    using MasterDatabaseModels = Nfield.Capi.Client.Core.MasterDatabase.Models;
    using Nfield.Capi.Client.Core.Business.Models;
    using Nfield.Capi.Client.Core.Extensions;

    /// <summary>
    /// The Binding attribute names IModelMapperProvider for this class, and callers reach the built
    /// mapper through the Mapper property.
    /// </summary>
    [Binding(typeof(IModelMapperProvider))]
    public class ModelMapperProvider : IModelMapperProvider
    {
        /// <summary>
        /// Used inside the address and sampling point rules to serialize SampleData and Quota and
        /// to deserialize Quota. It is read whenever those maps run, not only while the
        /// configuration is being built.
        /// </summary>
        private readonly IJsonConverter _jsonConverter;

        /// <summary>
        /// Assigned once in the constructor and only privately settable, so every caller of this
        /// instance shares the same mapper and configuration.
        /// </summary>
        public IMapper Mapper { get; private set; }

        /// <summary>
        /// Initialize the ModelMapperProvider class.
        /// </summary>
        /// <param name="jsonConverter">The JSON converter.</param>
        public ModelMapperProvider(IJsonConverter jsonConverter)
        {
            // Stored before the mapper is built, because the address and sampling point rules
            // captured in the configuration read this field whenever they map.
            _jsonConverter = jsonConverter;
            // Builds the configuration and turns it into an IMapper. Asking this mapper later for
            // a pair that is not registered in GetMapperConfiguration fails at mapping time with
            // an AutoMapper error.
            Mapper = GetMapperConfiguration().CreateMapper();
        }

        /// <summary>
        /// Creates the mapper configuration.
        /// </summary>
        private IConfigurationProvider GetMapperConfiguration()
        {
            // Every map lives in this single configuration, so a new pair must be added as a
            // CreateMap call inside one of the helpers called here.
            return new MapperConfiguration(cfg =>
            {
                // Master database pairs are registered first, then domain database pairs. Each
                // pair has its own source and destination types, so this order does not change any
                // result.
                CreateMapForMasterDatabase(cfg);
                CreateMapForDomainDatabase(cfg);
            });
        }

        /// <summary>
        /// Creates the map for MD database.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForMasterDatabase(IMapperConfigurationExpression cfg)
        {
            // Domain and User are mapped each way with no member rules. Only members whose names
            // and types match are copied, so a renamed member on either side would be left at its
            // default.
            cfg.CreateMap<MasterDatabaseModels.Domain, Domain>();
            cfg.CreateMap<Domain, MasterDatabaseModels.Domain>();

            cfg.CreateMap<MasterDatabaseModels.User, User>();
            cfg.CreateMap<User, MasterDatabaseModels.User>();
        }

        /// <summary>
        /// Creates the map for domain database.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private void CreateMapForDomainDatabase(IMapperConfigurationExpression cfg)
        {
            // Address rows keep SampleData as JSON text. Reading parses it with JArray.Parse,
            // which throws if the text is not a JSON array, and writing serializes the JArray back
            // through the JSON converter with true as the second argument. The added, appointment
            // start, appointment end and last contact dates pass through ToUtcDatetime in both
            // directions.
            CreateMapForAddress(cfg);
            // StartContactLocation is stored as text: it becomes a JObject through
            // AsNullableJObject when read and goes back to text through AsString when written. The
            // contact and interview start and end dates pass through ToUtcDatetime both ways.
            CreateMapForContact(cfg);
            // Only LastContactDate has a rule here. Every other interview result member is copied
            // by name, so the model and the row must keep matching member names.
            CreateMapForInterviewResult(cfg);
            // Type is renamed to ParaDataType, and Value is stored as JSON text. Reading parses it
            // with JToken.Parse, so scalars, arrays and objects are all accepted. Writing uses
            // Formatting.None, so a value read as {"a": 1} is saved back as {"a":1}.
            CreateMapForParadata(cfg);
            // Only LogTime passes through ToUtcDatetime; every other raw interview result member
            // maps by name.
            CreateMapForRawInterviewResult(cfg);
            // The database member is ResponseCode1 while the model calls it Code, so both
            // directions name the pair explicitly. Without these rules Code and ResponseCode1
            // would stay at their defaults.
            CreateMapForResponseCode(cfg);
            // ImageFileName is renamed to ImageName. Quota is stored as JSON text that the
            // converter deserializes into a QuotaLevel on read and serializes on write, again with
            // true as the second argument.
            CreateMapForSamplingPoint(cfg);
            // Reading converts SyncType and SyncResult through AsSyncType and AsSyncResultCode.
            // Writing sets only SyncResult explicitly, cast to int, and leaves SyncType and the
            // other members to name matching. LastSynchronization passes through ToUtcDatetime
            // both ways.
            CreateMapForSyncHistory(cfg);
            // Successful and Unsuccessful become SuccessfulCount and UnsuccessfulCount and back
            // again, so a row with Successful 3 yields a survey whose SuccessfulCount is 3.
            CreateMapForSurvey(cfg);
            // The audit log, response code, setting and translation pairs from here on have no
            // member rules and copy only members whose names and types match.
            CreateMapForSurveyAuditLog(cfg);
            // These three pairs map to the interviewing service client's models,
            // SurveyResponseCodeModel, SurveySettingModel and SurveyTranslationModel, rather than
            // to ClientData types.
            CreateMapForSurveyResponseCode(cfg);
            CreateMapForSurveySetting(cfg);
            CreateMapForSurveyTranslation(cfg);
        }

        /// <summary>
        /// Creates the map for address.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private void CreateMapForAddress(IMapperConfigurationExpression cfg)
        {
            ////Address ==> Domain.Address
            cfg.CreateMap<DomainDatabaseModels.Address, ClientData.Address>()
                .ForMember(dest => dest.SampleData, opt => opt.MapFrom(src => JArray.Parse(src.SampleData)))
                .ForMember(dest => dest.AddedDate, opt => opt.MapFrom(src => src.AddedDate.ToUtcDatetime()))
                .ForMember(dest => dest.AppointmentDate, opt => opt.MapFrom(src => src.AppointmentDate.ToUtcDatetime()))
                .ForMember(dest => dest.AppointmentEndDate, opt => opt.MapFrom(src => src.AppointmentEndDate.ToUtcDatetime()))
                .ForMember(dest => dest.LastContactDate, opt => opt.MapFrom(src => src.LastContactDate.ToUtcDatetime()));

            ////Domain.Address ==> Entity.Address
            cfg.CreateMap<ClientData.Address, DomainDatabaseModels.Address>()
                .ForMember(dest => dest.SampleData, opt => opt
                .MapFrom(src => _jsonConverter.SerializeObject(src.SampleData, true)))
                .ForMember(dest => dest.AddedDate, opt => opt.MapFrom(src => src.AddedDate.ToUtcDatetime()))
                .ForMember(dest => dest.AppointmentDate, opt => opt.MapFrom(src => src.AppointmentDate.ToUtcDatetime()))
                .ForMember(dest => dest.AppointmentEndDate, opt => opt.MapFrom(src => src.AppointmentEndDate.ToUtcDatetime()))
                .ForMember(dest => dest.LastContactDate, opt => opt.MapFrom(src => src.LastContactDate.ToUtcDatetime()));

        }

        /// <summary>
        /// Creates the map for contact.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForContact(IMapperConfigurationExpression cfg)
        {
            ////Contact ==> Domain.Contact
            cfg.CreateMap<DomainDatabaseModels.Contact, ClientData.Contact>()
                .ForMember(dest => dest.StartContactLocation, opt => opt.MapFrom(src => src.StartContactLocation.AsNullableJObject()))
                .ForMember(dest => dest.StartContactDate, opt => opt.MapFrom(src => src.StartContactDate.ToUtcDatetime()))
                .ForMember(dest => dest.EndContactDate, opt => opt.MapFrom(src => src.EndContactDate.ToUtcDatetime()))
                .ForMember(dest => dest.StartInterviewDate, opt => opt.MapFrom(src => src.StartInterviewDate.ToUtcDatetime()))
                .ForMember(dest => dest.EndInterviewDate, opt => opt.MapFrom(src => src.EndInterviewDate.ToUtcDatetime()));

            ////Domain.Contact ==> Entity.Contact
            cfg.CreateMap<ClientData.Contact, DomainDatabaseModels.Contact>()
                .ForMember(dest => dest.StartContactLocation, opt => opt.MapFrom(src => src.StartContactLocation.AsString()))
                .ForMember(dest => dest.StartContactDate, opt => opt.MapFrom(src => src.StartContactDate.ToUtcDatetime()))
                .ForMember(dest => dest.EndContactDate, opt => opt.MapFrom(src => src.EndContactDate.ToUtcDatetime()))
                .ForMember(dest => dest.StartInterviewDate, opt => opt.MapFrom(src => src.StartInterviewDate.ToUtcDatetime()))
                .ForMember(dest => dest.EndInterviewDate, opt => opt.MapFrom(src => src.EndInterviewDate.ToUtcDatetime()));
        }

        /// <summary>
        /// Creates the map for interview result.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForInterviewResult(IMapperConfigurationExpression cfg)
        {
            ////Entity.InterviewResult ==> Models.InterviewResult
            cfg.CreateMap<DomainDatabaseModels.InterviewResult, InterviewResult>()
                .ForMember(dest => dest.LastContactDate, opt =>
                {
                    // The rule is written as a block body but holds only this single MapFrom; any
                    // further option for LastContactDate would go alongside it.
                    opt.MapFrom(src => src.LastContactDate.ToUtcDatetime());
                });

            ////Models.InterviewResult ==> Entity.InterviewResult
            cfg.CreateMap<InterviewResult, DomainDatabaseModels.InterviewResult>()
                .ForMember(dest => dest.LastContactDate, opt =>
                {
                    // This mirrors the read rule, so a LastContactDate mapped from a row and then
                    // back to a row passes through ToUtcDatetime twice.
                    opt.MapFrom(src => src.LastContactDate.ToUtcDatetime());
                });
        }

        /// <summary>
        /// Creates the map for paradata.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForParadata(IMapperConfigurationExpression cfg)
        {
            ////Paradata ==> ClientData.SurveyParaData
            cfg.CreateMap<DomainDatabaseModels.Paradata, SurveyParaData>()
                .ForMember(dest => dest.ParaDataType, opt => { opt.MapFrom(src => src.Type); })
                .ForMember(dest => dest.Value, opt => { opt.MapFrom(src => JToken.Parse(src.Value)); });

            ////ClientData.SurveyParaData ==> Paradata
            cfg.CreateMap<SurveyParaData, DomainDatabaseModels.Paradata>()
                .ForMember(dest => dest.Type, opt => { opt.MapFrom(src => src.ParaDataType); })
                .ForMember(dest => dest.Value, opt => { opt.MapFrom(src => src.Value.ToString(Newtonsoft.Json.Formatting.None)); });
        }

        /// <summary>
        /// Creates the map for raw interview result.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForRawInterviewResult(IMapperConfigurationExpression cfg)
        {
            ////RawInterviewResult ==> ClientData.RawInterviewResult
            cfg.CreateMap<DomainDatabaseModels.RawInterviewResult, ClientData.RawInterviewResult>()
                .ForMember(dest => dest.LogTime, opt => opt.MapFrom(src => src.LogTime.ToUtcDatetime()));

            ////ClientData.RawInterviewResult ==> RawInterviewResult
            cfg.CreateMap<ClientData.RawInterviewResult, DomainDatabaseModels.RawInterviewResult>()
                .ForMember(dest => dest.LogTime, opt => opt.MapFrom(src => src.LogTime.ToUtcDatetime()));
        }

        /// <summary>
        /// Creates the map for response code.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForResponseCode(IMapperConfigurationExpression cfg)
        {
            ////ResponseCode ==> ResponseCodeModel
            cfg.CreateMap<DomainDatabaseModels.ResponseCode, ResponseCodeModel>()
                .ForMember(dest => dest.Code, opt => { opt.MapFrom(src => src.ResponseCode1); });

            ////ResponseCodeModel ==> ResponseCode
            cfg.CreateMap<ResponseCodeModel, DomainDatabaseModels.ResponseCode>()
                .ForMember(dest => dest.ResponseCode1, opt => { opt.MapFrom(src => src.Code); });
        }

        /// <summary>
        /// Creates the map for sampling point.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private void CreateMapForSamplingPoint(IMapperConfigurationExpression cfg)
        {
            ////DomainDatabaseModels.SamplingPoint ==> ClientData.SamplingPoint
            cfg.CreateMap<DomainDatabaseModels.SamplingPoint, ClientData.SamplingPoint>()
                .ForMember(dest => dest.ImageName, opt => { opt.MapFrom(src => src.ImageFileName); })
                .ForMember(dest => dest.Quota, opt => { opt.MapFrom(src => _jsonConverter.DeserializeObject<ClientData.QuotaLevel>(src.Quota)); });

            ////ClientData.SamplingPoint ==> DomainDatabaseModels.SamplingPoint
            cfg.CreateMap<ClientData.SamplingPoint, DomainDatabaseModels.SamplingPoint>()
                .ForMember(dest => dest.ImageFileName, opt => { opt.MapFrom(src => src.ImageName); })
                .ForMember(dest => dest.Quota, opt => { opt.MapFrom(src => _jsonConverter.SerializeObject(src.Quota, true)); });
        }

        /// <summary>
        /// Creates the map for sync history.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForSyncHistory(IMapperConfigurationExpression cfg)
        {
            ////SyncHistory ==> ClientData.SyncHistory
            cfg.CreateMap<DomainDatabaseModels.SyncHistory, ClientData.SyncHistory>()
                .ForMember(dest => dest.LastSynchronization, opt => opt.MapFrom(src => src.LastSynchronization.ToUtcDatetime()))
                .ForMember(dest => dest.SyncType, opt => opt.MapFrom(src => src.SyncType.AsSyncType()))
                .ForMember(dest => dest.SyncResult, opt => opt.MapFrom(src => src.SyncResult.AsSyncResultCode()));

            ////ClientData.SyncHistory ==> SyncHistory
            cfg.CreateMap<ClientData.SyncHistory, DomainDatabaseModels.SyncHistory>()
                .ForMember(dest => dest.LastSynchronization, opt => opt.MapFrom(src => src.LastSynchronization.ToUtcDatetime()))
                .ForMember(dest => dest.SyncResult, opt => { opt.MapFrom(src => (int)src.SyncResult); });
        }

        /// <summary>
        /// Creates the map for survey.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForSurvey(IMapperConfigurationExpression cfg)
        {
            ////DomainDatabaseModels.Survey ==> ClientData.Survey
            cfg.CreateMap<DomainDatabaseModels.Survey, ClientData.Survey>()
                .ForMember(dest => dest.SuccessfulCount, opt => opt.MapFrom(src => src.Successful))
                .ForMember(dest => dest.UnsuccessfulCount, opt => opt.MapFrom(src => src.Unsuccessful));

            ////ClientData.Survey ==> DomainDatabaseModels.Survey
            cfg.CreateMap<ClientData.Survey, DomainDatabaseModels.Survey>()
                .ForMember(dest => dest.Successful, opt => opt.MapFrom(src => src.SuccessfulCount))
                .ForMember(dest => dest.Unsuccessful, opt => opt.MapFrom(src => src.UnsuccessfulCount));
        }

        /// <summary>
        /// Creates the map for survey audit log.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForSurveyAuditLog(IMapperConfigurationExpression cfg)
        {
            ////SurveyAuditLog ==> ClientData.SurveyAuditLog
            cfg.CreateMap<DomainDatabaseModels.SurveyAuditLog, ClientData.SurveyAuditLog>();

            ////ClientData.SurveyAuditLog ==> SurveyAuditLog
            cfg.CreateMap<ClientData.SurveyAuditLog, DomainDatabaseModels.SurveyAuditLog>();
        }

        /// <summary>
        /// Creates the map for survey response code.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForSurveyResponseCode(IMapperConfigurationExpression cfg)
        {
            ////DomainDatabaseModels.SurveyResponseCode ==> TordeRia.Nfield.Capi.Interviewing.Service.Client.SurveyResponseCodeModel
            cfg.CreateMap<DomainDatabaseModels.SurveyResponseCode, SurveyResponseCodeModel>();

            ////TordeRia.Nfield.Capi.Interviewing.Service.Client.SurveyResponseCodeModel ==>  DomainDatabaseModels.SurveyResponseCode
            cfg.CreateMap<SurveyResponseCodeModel, DomainDatabaseModels.SurveyResponseCode>();
        }

        /// <summary>
        /// Creates the map for survey setting.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForSurveySetting(IMapperConfigurationExpression cfg)
        {
            ////DomainDatabaseModels.SurveySetting ==> TordeRia.Nfield.Capi.Interviewing.Service.Client.SurveySettingModel
            cfg.CreateMap<DomainDatabaseModels.SurveySetting, SurveySettingModel>();

            ////TordeRia.Nfield.Capi.Interviewing.Service.Client.SurveySettingModel ==>  DomainDatabaseModels.SurveySetting
            cfg.CreateMap<SurveySettingModel, DomainDatabaseModels.SurveySetting>();
        }

        /// <summary>
        /// Creates the map for survey translation.
        /// </summary>
        /// <param name="cfg">The CFG.</param>
        private static void CreateMapForSurveyTranslation(IMapperConfigurationExpression cfg)
        {
            ////DomainDatabaseModels.SurveyTranslation ==> TordeRia.Nfield.Capi.Interviewing.Service.Client.SurveyTranslationModel
            cfg.CreateMap<DomainDatabaseModels.SurveyTranslation, SurveyTranslationModel>();

            ////TordeRia.Nfield.Capi.Interviewing.Service.Client.SurveyTranslationModel ==>  DomainDatabaseModels.SurveyTranslation
            cfg.CreateMap<SurveyTranslationModel, DomainDatabaseModels.SurveyTranslation>();
        }
    }
}
