/*
 * Converts between interview engine types and the Contracts data types using AutoMapper's static
 * Mapper. Every map is registered by Bootstrap inside the constructor, so registration must happen
 * before any Map call. Most maps run from engine to contract. Only Answer and InterviewData are
 * mapped back from contract to engine. Mapping a Screen also runs a fix-up that sets its single
 * ActiveSegment from the ActiveSegments collection. Because the static Mapper is global, the
 * registrations are shared by all code that uses it, and each new instance registers them again.
 */
namespace Nfield.Capi.Client.Core.Interviewing
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using AutoMapper;

    using Contracts = TordeRia.Nfield.Interviewing.Contracts;

    using TordeRia.Counters;
    using TordeRia.DependencyInjection;
    using TordeRia.Nfield.InterviewEngine;
    using TordeRia.Nfield.InterviewEngine.QuickCode;

    [Binding(typeof(IInterviewMapper), Behavior = BindingBehavior.Singleton)]
    internal class InterviewMapper : IInterviewMapper
    {
        /// <summary>
        /// Used only to time the InterviewResult mapping, which is the largest object graph mapped
        /// here.
        /// </summary>
        private readonly IPerformanceMeter _performanceMeter;

        public InterviewMapper(IPerformanceMeter performanceMeter)
        {
            this._performanceMeter = performanceMeter;
            // Registration runs before the instance is usable, so every Map overload can rely on
            // the maps already existing.
            Bootstrap();
        }

        public Contracts.Data.InterviewResult Map(InterviewResult source)
        {
            // Start and Halt bracket only the AutoMapper call, so the measurement covers the
            // conversion alone.
            this._performanceMeter.Start("Interview Mapper map interview result");
            var result = Mapper.Map<InterviewResult, Contracts.Data.InterviewResult>(source);
            this._performanceMeter.Halt();
            return result;
        }

        public InterviewData Map(Contracts.Data.InterviewData source)
        {
            return Mapper.Map<Contracts.Data.InterviewData, InterviewData>(source);
        }

        public IEnumerable<Contracts.Data.Style> Map(IEnumerable<Style> source)
        {
            return Mapper.Map<IEnumerable<Style>, IEnumerable<Contracts.Data.Style>>(source);
        }

        public IEnumerable<Contracts.Data.ErrorMessage> Map(IEnumerable<ErrorMessage> source)
        {
            return Mapper.Map<IEnumerable<ErrorMessage>, IEnumerable<Contracts.Data.ErrorMessage>>(source);
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private static void Bootstrap()
        {
            Mapper.CreateMap<InterviewResult, Contracts.Data.InterviewResult>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewStatus, Contracts.Data.InterviewStatus>();
            Mapper.CreateMap<TordeRia.Nfield.InterviewEngine.InterviewStatusCode, Contracts.Data.InterviewStatusCode>();
            // AfterMap runs once the generated member copy has finished. This lets
            // CopyActiveSegment read the already mapped ActiveSegments on the contract screen.
            Mapper.CreateMap<Screen, Contracts.Data.Screen>().AfterMap((_, screen) => CopyActiveSegment(screen));
            Mapper.CreateMap<MatrixExtensions, Contracts.Data.MatrixExtensions>();
            Mapper.CreateMap<Style, Contracts.Data.Style>();
            Mapper.CreateMap<FontStyles, Contracts.Data.FontStyles>();
            Mapper.CreateMap<Button, Contracts.Data.Button>();
            Mapper.CreateMap<Segment, Contracts.Data.Segment>();
            Mapper.CreateMap<Group, Contracts.Data.Group>();
            Mapper.CreateMap<Paragraph, Contracts.Data.Paragraph>();
            // Include tells AutoMapper that members typed as the base class should map to the
            // matching derived contract type. The derived maps are still registered on their own
            // lines below.
            Mapper.CreateMap<ParagraphContentBase, Contracts.Data.ParagraphContentBase>()
                .Include<CategoryList, Contracts.Data.CategoryList>()
                .Include<Open, Contracts.Data.Open>()
                .Include<BasicParagraphContent, Contracts.Data.BasicParagraphContent>();
            Mapper.CreateMap<CategoryList, Contracts.Data.CategoryList>();
            Mapper.CreateMap<CategoryGroup, Contracts.Data.CategoryGroup>();
            Mapper.CreateMap<Category, Contracts.Data.Category>();
            // Open and BasicParagraphContent appear under both paragraph content and category
            // label content, so both base maps include them.
            Mapper.CreateMap<CategoryLabelContentBase, Contracts.Data.CategoryLabelContentBase>()
                .Include<Open, Contracts.Data.Open>()
                .Include<BasicParagraphContent, Contracts.Data.BasicParagraphContent>();
            Mapper.CreateMap<Open, Contracts.Data.Open>();
            Mapper.CreateMap<Label<BasicParagraphContent>, Contracts.Data.Label<Contracts.Data.BasicParagraphContent>>();
            Mapper.CreateMap<Label<CategoryLabelContentBase>, Contracts.Data.Label<Contracts.Data.CategoryLabelContentBase>>();
            Mapper.CreateMap<BasicParagraphContent, Contracts.Data.BasicParagraphContent>();
            // Covers the three kinds of paragraph content values, so mixed text, line breaks and
            // pictures keep their concrete types.
            Mapper.CreateMap<BasicParagraphContentValueBase, Contracts.Data.BasicParagraphContentValueBase>()
                .Include<TextContent, Contracts.Data.TextContent>()
                .Include<LineBreakContent, Contracts.Data.LineBreakContent>()
                .Include<PictureContent, Contracts.Data.PictureContent>();
            Mapper.CreateMap<TextContent, Contracts.Data.TextContent>();
            Mapper.CreateMap<LineBreakContent, Contracts.Data.LineBreakContent>();
            Mapper.CreateMap<PictureContent, Contracts.Data.PictureContent>();
            Mapper.CreateMap<Constraint, Contracts.Data.Constraint>();
            Mapper.CreateMap<LabelPosition, Contracts.Data.LabelPosition>();
            Mapper.CreateMap<Answer, Contracts.Data.Answer>();
            Mapper.CreateMap<ErrorMessage, Contracts.Data.ErrorMessage>();

            // These are the only reverse maps. They are what lets posted answers and interview
            // data from the client be turned back into engine objects.
            Mapper.CreateMap<Contracts.Data.Answer, Answer>();
            Mapper.CreateMap<Contracts.Data.InterviewData, InterviewData>();
        }

        /// <summary>
        /// A lone active segment is copied across; with none, null is set. With several, a stand-alone segment with
        /// the "Error" rendering directive and IsActive set takes its place.
        /// </summary>
        private static void CopyActiveSegment(Contracts.Data.Screen screen)
        {
            var result = screen;
            // Checking that the count is at most one first means SingleOrDefault can never throw
            // for having more than one element. For example, zero segments gives null, one gives
            // that segment, and three give the Error placeholder.
            result.ActiveSegment = screen.ActiveSegments.Count() <= 1
                                      ? screen.ActiveSegments.SingleOrDefault()
                                      : new Contracts.Data.Segment
                                      {
                                          RenderingDirective = "Error",
                                          IsActive = true
                                      };
        }
    }
}
