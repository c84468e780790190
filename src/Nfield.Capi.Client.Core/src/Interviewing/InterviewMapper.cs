/*
 * Translates interview results, screens, styles and error messages from the
 * TordeRia.Nfield.InterviewEngine types into the Interviewing.Contracts.Data types, and translates
 * contract InterviewData back into engine InterviewData, all through one AutoMapper instance. The
 * constructor builds that instance once through Bootstrap, and the Binding attribute registers the
 * class as a singleton, so every caller shares the same configuration. Only the InterviewResult
 * mapping is timed through the injected performance meter; the other Map overloads call AutoMapper
 * directly. Screens get an extra post-mapping step that collapses their active segments into one
 * ActiveSegment value.
 */
using System.Linq;
using AutoMapper;
using TordeRia.DependencyInjection;
using TordeRia.Nfield.Interviewing.Contracts.Data;
using TordeRia.Counters;
using System.Collections.Generic;

namespace Nfield.Capi.Client.Core.Interviewing
{
    using Interviewing = TordeRia.Nfield.Interviewing;

    /// <summary>
    /// Registered as the singleton IInterviewMapper, so the configuration work in Bootstrap runs
    /// once per container rather than once per mapping call.
    /// </summary>
    [Binding(typeof(IInterviewMapper), Behavior = BindingBehavior.Singleton)]
    internal class InterviewMapper : IInterviewMapper
    {
        private readonly IPerformanceMeter _performanceMeter;

        public InterviewMapper(IPerformanceMeter performanceMeter)
        {
            _performanceMeter = performanceMeter;
            // Bootstrap is static and does not touch _performanceMeter, so the order of these two
            // assignments does not matter; _mapper is readonly and can only be set here.
            _mapper = Bootstrap();
        }

        private readonly IMapper _mapper;

        public InterviewResult Map(TordeRia.Nfield.InterviewEngine.InterviewResult source)
        {
            // Halt is called after the mapping returns, so the timed span covers the whole
            // AutoMapper conversion of the result's object graph.
            _performanceMeter.Start("Interview Mapper map interview result");
            var target = _mapper.Map<TordeRia.Nfield.InterviewEngine.InterviewResult, InterviewResult>(source);
            _performanceMeter.Halt();
            return target;
        }

        public TordeRia.Nfield.InterviewEngine.InterviewData Map(InterviewData source)
        {
            // This is the only contract-to-engine overload, and it depends on the reverse maps
            // registered at the end of Bootstrap.
            return _mapper.Map<InterviewData, TordeRia.Nfield.InterviewEngine.InterviewData>(source);
        }

        public IEnumerable<Style> Map(IEnumerable<TordeRia.Nfield.InterviewEngine.QuickCode.Style> source)
        {
            // AutoMapper maps each element through the Style map in Bootstrap and builds the
            // target sequence; no separate collection map is registered.
            return _mapper.Map<IEnumerable<TordeRia.Nfield.InterviewEngine.QuickCode.Style>, IEnumerable<Style>>(source);
        }

        public IEnumerable<ErrorMessage> Map(IEnumerable<TordeRia.Nfield.InterviewEngine.ErrorMessage> source)
        {
            return _mapper.Map<IEnumerable<TordeRia.Nfield.InterviewEngine.ErrorMessage>, IEnumerable<ErrorMessage>>(source);
        }

        private static IMapper Bootstrap()
        {
            var mapperConfiguration = new MapperConfiguration(mapper =>
            {
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewResult, InterviewResult>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewStatus, InterviewStatus>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewStatusCode, InterviewStatusCode>();
                // AfterMap runs after AutoMapper has filled the destination screen's members, so
                // CopyActiveSegment sees the already mapped ActiveSegments and derives
                // ActiveSegment from them.
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Screen, Interviewing.Contracts.Data.Screen>()
                    .AfterMap((_, screen) => CopyActiveSegment(screen));
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.MatrixExtensions, Interviewing.Contracts.Data.MatrixExtensions>();
                
                // Quick Code
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.QuickCode.Style, Style>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.QuickCode.FontStyles, FontStyles>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Button, Interviewing.Contracts.Data.Button>();

                // Segments and rendering groups

                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Segment, Interviewing.Contracts.Data.Segment>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Group, Interviewing.Contracts.Data.Group>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Paragraph, Interviewing.Contracts.Data.Paragraph>();

                // Include makes a source declared as ParagraphContentBase map to the contract type
                // matching its runtime type, so an engine CategoryList becomes a contract
                // CategoryList; each included pair still needs its own CreateMap below.
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.ParagraphContentBase, Interviewing.Contracts.Data.ParagraphContentBase>()
                    .Include<TordeRia.Nfield.InterviewEngine.CategoryList, Interviewing.Contracts.Data.CategoryList>()
                    .Include<TordeRia.Nfield.InterviewEngine.Open, Interviewing.Contracts.Data.Open>()
                    .Include<TordeRia.Nfield.InterviewEngine.BasicParagraphContent, Interviewing.Contracts.Data.BasicParagraphContent>();

                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.CategoryList, Interviewing.Contracts.Data.CategoryList>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.CategoryGroup, Interviewing.Contracts.Data.CategoryGroup>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Category, Interviewing.Contracts.Data.Category>();

                // Open and BasicParagraphContent are included under this base as well as under
                // ParagraphContentBase, so properties typed as either base keep the derived type.
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.CategoryLabelContentBase, Interviewing.Contracts.Data.CategoryLabelContentBase>()
                    .Include<TordeRia.Nfield.InterviewEngine.Open, Interviewing.Contracts.Data.Open>()
                    .Include<TordeRia.Nfield.InterviewEngine.BasicParagraphContent, BasicParagraphContent>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Open, Interviewing.Contracts.Data.Open>();


                // Label is generic, so each closed Label type used by the contracts needs its own
                // map.
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Label<TordeRia.Nfield.InterviewEngine.BasicParagraphContent>, Label<BasicParagraphContent>>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Label<TordeRia.Nfield.InterviewEngine.CategoryLabelContentBase>, Label<CategoryLabelContentBase>>();

                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.BasicParagraphContent, BasicParagraphContent>();

                // The same Include pattern applies to the content values inside
                // BasicParagraphContent: text, line breaks, pictures and links.
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.BasicParagraphContentValueBase, BasicParagraphContentValueBase>()
                    .Include<TordeRia.Nfield.InterviewEngine.TextContent, Interviewing.Contracts.Data.TextContent>()
                    .Include<TordeRia.Nfield.InterviewEngine.LineBreakContent, Interviewing.Contracts.Data.LineBreakContent>()
                    .Include<TordeRia.Nfield.InterviewEngine.PictureContent, Interviewing.Contracts.Data.PictureContent>()
                    .Include<TordeRia.Nfield.InterviewEngine.LinkContent, Interviewing.Contracts.Data.LinkContent>();

                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.TextContent, Interviewing.Contracts.Data.TextContent>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.LineBreakContent, Interviewing.Contracts.Data.LineBreakContent>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.PictureContent, Interviewing.Contracts.Data.PictureContent>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.LinkContent, Interviewing.Contracts.Data.LinkContent>();

                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Constraint, Interviewing.Contracts.Data.Constraint>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.LabelPosition, LabelPosition>();

                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.Answer, Interviewing.Contracts.Data.Answer>();
                mapper.CreateMap<TordeRia.Nfield.InterviewEngine.ErrorMessage, Interviewing.Contracts.Data.ErrorMessage>();
                // AutoMapper maps are one-way, so Answer is registered again in the
                // contract-to-engine direction, alongside the forward map above.
                mapper.CreateMap<TordeRia.Nfield.Interviewing.Contracts.Data.Answer, TordeRia.Nfield.InterviewEngine.Answer>();
                mapper.CreateMap<TordeRia.Nfield.Interviewing.Contracts.Data.InterviewData, TordeRia.Nfield.InterviewEngine.InterviewData>();
            });

            return mapperConfiguration.CreateMapper();
        }

        /// <summary>
        /// Replaces the destination's ActiveSegment from its ActiveSegments. With 0 segments
        /// SingleOrDefault gives null, with 1 it gives that segment, and with 2 or more a new
        /// Segment with RenderingDirective "Error" and IsActive true is set instead. ActiveSegments
        /// is enumerated twice, once for Count and once for SingleOrDefault.
        /// </summary>
        private static void CopyActiveSegment(Screen screen)
        {
            var contractScreen = screen;
            // The single active segment becomes the active segment; several active segments yield an error segment
            contractScreen.ActiveSegment = 
                screen.ActiveSegments.Count() <= 1 
                ? screen.ActiveSegments.SingleOrDefault() 
                : new Segment() { RenderingDirective = "Error", IsActive = true};
        }
    }
}
