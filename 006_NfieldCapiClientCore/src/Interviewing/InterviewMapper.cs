/*
 * Converts between the interview engine's object model and the interviewing contract types, using
 * AutoMapper's static Mapper. The constructor runs Bootstrap, which registers each type pair on
 * the shared static configuration, so those maps exist before any Map overload is called. Engine
 * results, styles and error messages are mapped out to contract types, while contract
 * InterviewData is mapped back into the engine type. Of the four overloads, only the
 * InterviewResult overload is timed through the performance meter.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System.Collections.Generic;
    using AutoMapper;
    using TordeRia.Counters;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.Interviewing.Contracts.Data;
    using Contracts = TordeRia.Nfield.Interviewing.Contracts;

    /// <summary>
    /// Android Interview Mapper.
    /// </summary>
    [Binding(typeof(IInterviewMapper), Behavior = BindingBehavior.Singleton)]
    internal class InterviewMapper : IInterviewMapper
    {
        /// <summary>
        /// Used only to time the InterviewResult mapping.
        /// </summary>
        private readonly IPerformanceMeter _performanceMeter;

        /// <summary>
        /// Initializes a new instance of the <see cref="InterviewMapper" /> class.
        /// </summary>
        /// <param name="performanceMeter">The performance meter.</param>
        public InterviewMapper(IPerformanceMeter performanceMeter)
        {
            _performanceMeter = performanceMeter;
            // Bootstrap writes to the static Mapper, so its maps are process-wide rather than
            // owned by this instance; the class is registered as a singleton.
            Bootstrap();
        }

        /// <summary>
        /// Maps the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        /// The mapped InterviewResult.
        /// </returns>
        public InterviewResult Map(TordeRia.Nfield.InterviewEngine.InterviewResult source)
        {
            // Start and Halt bracket only the mapping call, so the measured time leaves out the
            // engine work that produced the source.
            _performanceMeter.Start("Interview Mapper map interview result");
            var result = Mapper.Map<TordeRia.Nfield.InterviewEngine.InterviewResult, InterviewResult>(source);
            _performanceMeter.Halt();
            return result;
        }

        /// <summary>
        /// Maps the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        /// The mapped InterviewData.
        /// </returns>
        public TordeRia.Nfield.InterviewEngine.InterviewData Map(Contracts.Data.InterviewData source)
        {
            // This is the reverse direction, from contract to engine. It depends on the Answer and
            // InterviewData maps registered at the end of Bootstrap.
            return Mapper.Map<Contracts.Data.InterviewData, TordeRia.Nfield.InterviewEngine.InterviewData>(source);
        }

        /// <summary>
        /// Maps the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The mapped styles.</returns>
        public IEnumerable<Style> Map(IEnumerable<TordeRia.Nfield.InterviewEngine.QuickCode.Style> source)
        {
            // AutoMapper maps the sequence element by element with the Style map, so no separate
            // collection map is registered.
            return Mapper.Map<IEnumerable<TordeRia.Nfield.InterviewEngine.QuickCode.Style>, IEnumerable<Style>>(source);
        }

        /// <summary>
        /// Maps the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The mapped error messages</returns>
        public IEnumerable<ErrorMessage> Map(IEnumerable<TordeRia.Nfield.InterviewEngine.ErrorMessage> source)
        {
            // Mapped element by element with the ErrorMessage map, in the same way as the styles.
            return Mapper.Map<IEnumerable<TordeRia.Nfield.InterviewEngine.ErrorMessage>, IEnumerable<ErrorMessage>>(source);
        }

        /// <summary>
        /// Bootstraps this instance.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private static void Bootstrap()
        {
            // Results
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewResult, InterviewResult>();
            // Each type reachable from an InterviewResult needs its own map here; AutoMapper fails
            // at map time when it meets a source and destination pair it has no map for.
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewStatus, InterviewStatus>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewStatusCode, InterviewStatusCode>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Screen, Screen>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.QuickCode.Style, Style>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.QuickCode.FontStyles, FontStyles>();

            // Screens, Segments, Groups & Paragraphs
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Button, Button>();
            // These maps follow the screen's nesting from segment to group to paragraph, matching
            // the object chain used to warm the mapper.
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Segment, Segment>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Group, Group>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Paragraph, Paragraph>();
            // Include makes AutoMapper choose the derived map when a ParagraphContentBase item is
            // really a CategoryList, Open or BasicParagraphContent. The contract list then holds
            // the derived type instead of a bare base. Each included pair also needs its own
            // CreateMap, and those are registered below.
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.ParagraphContentBase, ParagraphContentBase>()
                .Include<TordeRia.Nfield.InterviewEngine.CategoryList, Contracts.Data.CategoryList>()
                .Include<TordeRia.Nfield.InterviewEngine.Open, Contracts.Data.Open>()
                .Include<TordeRia.Nfield.InterviewEngine.BasicParagraphContent, Contracts.Data.BasicParagraphContent>();

            // Categories
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.CategoryList, TordeRia.Nfield.Interviewing.Contracts.Data.CategoryList>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.CategoryGroup, TordeRia.Nfield.Interviewing.Contracts.Data.CategoryGroup>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Category, TordeRia.Nfield.Interviewing.Contracts.Data.Category>();
            // Open and BasicParagraphContent are included a second time under this base, so the
            // same derived maps serve both paragraph contents and category label contents.
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.CategoryLabelContentBase, Contracts.Data.CategoryLabelContentBase>()
                .Include<TordeRia.Nfield.InterviewEngine.Open, Contracts.Data.Open>()
                .Include<TordeRia.Nfield.InterviewEngine.BasicParagraphContent, Contracts.Data.BasicParagraphContent>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Open, TordeRia.Nfield.Interviewing.Contracts.Data.Open>();

            // Labels, Texts, Lines and Pictures
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Label<TordeRia.Nfield.InterviewEngine.BasicParagraphContent>, TordeRia.Nfield.Interviewing.Contracts.Data.Label<TordeRia.Nfield.Interviewing.Contracts.Data.BasicParagraphContent>>();
            // Each closed generic Label needs its own map. Only these two closed forms are
            // registered, one over BasicParagraphContent and one over CategoryLabelContentBase.
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Label<TordeRia.Nfield.InterviewEngine.CategoryLabelContentBase>, Contracts.Data.Label<Contracts.Data.CategoryLabelContentBase>>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.BasicParagraphContent, Contracts.Data.BasicParagraphContent>();
            // Through Include, text, line-break and picture values resolve to their derived maps
            // rather than to the base.
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.BasicParagraphContentValueBase, Contracts.Data.BasicParagraphContentValueBase>()
                .Include<TordeRia.Nfield.InterviewEngine.TextContent, Contracts.Data.TextContent>()
                .Include<TordeRia.Nfield.InterviewEngine.LineBreakContent, Contracts.Data.LineBreakContent>()
                .Include<TordeRia.Nfield.InterviewEngine.PictureContent, Contracts.Data.PictureContent>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.TextContent, Contracts.Data.TextContent>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.LineBreakContent, Contracts.Data.LineBreakContent>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.PictureContent, TordeRia.Nfield.Interviewing.Contracts.Data.PictureContent>();

            // Constraints
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Constraint, TordeRia.Nfield.Interviewing.Contracts.Data.Constraint>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.LabelPosition, Contracts.Data.LabelPosition>();
            // This map runs from engine to contract only. The opposite Answer map is registered
            // separately further down, because AutoMapper maps work in one direction.
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Answer, TordeRia.Nfield.Interviewing.Contracts.Data.Answer>();

            // Error Messages
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.ErrorMessage, TordeRia.Nfield.Interviewing.Contracts.Data.ErrorMessage>();

            // InterviewData
            Mapper.CreateMap<Contracts.Data.Answer, TordeRia.Nfield.InterviewEngine.Answer>();
            // This is the one map that feeds data into the engine. The Answer map just above
            // converts each answer inside the submitted InterviewData.
            Mapper.CreateMap<TordeRia.Nfield.Interviewing.Contracts.Data.InterviewData, TordeRia.Nfield.InterviewEngine.InterviewData>();
        }
    }
}
