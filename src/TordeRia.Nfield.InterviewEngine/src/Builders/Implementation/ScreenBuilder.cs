/*
 * Builds one interview screen. ScreenBuilder keeps an ordered list of segment builders made by the
 * segment builder factory. Build turns each of them into an active segment and adds localized
 * buttons, error messages, the template, the theme and the matrix settings. The newest segment is
 * exposed as CurrentSegmentBuilder, and RemoveCurrentSegment removes only the last one.
 * ScreenBuilderFactory gets builders through the Func delegate that Init registers on the
 * resolver, and it sets the screen id on each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Helpers;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;

namespace TordeRia.Nfield.InterviewEngine.Builders.Implementation
{
    [Binding(typeof(ScreenBuilder))]
    internal class ScreenBuilder : ExecutionContextExtensionBase<IScreenBuilder>, IScreenBuilder
    {
        [StaticInitMethod]
        public static void Init(IDependencyResolver dependencyResolver)
        {
            Ensure.ArgumentNotNull(dependencyResolver, "dependencyResolver");
            // The delegate calls Resolve on every call, so CreateScreenBuilder asks the resolver
            // for a builder each time instead of reusing one captured at startup.
            dependencyResolver.AddInstanceBinding<Func<ScreenBuilder>>(() => dependencyResolver.Resolve<ScreenBuilder>());
        }

        private readonly ISegmentBuilderFactory _segmentBuilderFactory;

        private readonly IList<ISegmentBuilder> _segmentBuilders = new List<ISegmentBuilder>();
        private IVariableValuesHelper _variableValuesHelper;

        public ScreenBuilder(ISegmentBuilderFactory segmentBuilderFactory)
        {
            Ensure.ArgumentNotNull(segmentBuilderFactory, "segmentBuilderFactory");
            _segmentBuilderFactory = segmentBuilderFactory;
            // Starts with an empty object so that Build can read Directive, Options and
            // ContainsMatrix without a null check.
            MatrixExtensions = new MatrixExtensions();
        }

        private IVariableValuesHelper VariableValuesHelper
        {
            // Fetched from the execution context on first use and then cached. If the lookup
            // returns null, ?? tries it again on the next read.
            get { return _variableValuesHelper ?? (_variableValuesHelper = ExecutionContext.GetExtension<IVariableValuesHelper>()); }
        }

        #region IScreenBuilder Members

        public string ScreenId { get; internal set; }

        public IEnumerable<Segment> PreviousSegments { get; set; }

        public IEnumerable<ButtonDefinition> Buttons
        {
            // Buttons from all segments are flattened in segment order and grouped by Name, and
            // the last definition of each name wins. Example: segment 1 adds Next and Back and
            // segment 2 adds Next. The result is segment 2's Next followed by Back, ordered by
            // where each name first appears.
            get { return _segmentBuilders.SelectMany(s => s.Buttons).GroupBy(p => p.Name).Select(g => g.Last()); }
        }

        public IEnumerable<ErrorMessage> ErrorMessages
        {
            get
            {
                var errorMessages = new List<ErrorMessage>();
                // When no survey is loaded, the result is an empty list, not null. Each read
                // builds a new list.
                if (ExecutionContext.Survey != null)
                {
                    var currentLanguage = ExecutionContext.GetExtension<IVariableValuesHelper>().CurrentLanguage;
                    // Gives one message per entry in ErrorMessageDefinition.All, localized for the
                    // current language and interview type.
                    errorMessages.AddRange(ErrorMessageDefinition.All.Select(definition => ExecutionContext.Survey.GetLocalizedErrorMessage(definition, currentLanguage, ExecutionContext.InterviewType)));
                }
                return errorMessages;
            }
        }

        public bool ContainsMatrix { get; set; }

        public MatrixExtensions MatrixExtensions {get; set;}

        public ISegmentBuilder CurrentSegmentBuilder { get; set; }

        public void RemoveCurrentSegment()
        {
            // Needs at least one segment, because on an empty list RemoveAt(-1) throws. The
            // current segment becomes null, not the segment before it.
            _segmentBuilders.RemoveAt(_segmentBuilders.Count - 1);
            CurrentSegmentBuilder = null;
        }

        public ISegmentBuilder AddSegmentBuilder(string segmentId)
        {
            // isFirst is true only when no segment is held yet. After the only segment is removed,
            // the next one added counts as first again.
            var segmentBuilder = _segmentBuilderFactory.CreateSegmentBuilder(segmentId, _segmentBuilders.Count == 0, this);
            _segmentBuilders.Add(segmentBuilder);
            CurrentSegmentBuilder = segmentBuilder;
            return segmentBuilder;
        }

        public Screen Build()
        {
            string template = null;
            string theme = null;
            
            // The renderer's default template and theme apply only inside the init block, and only
            // when a renderer extension exists. Otherwise both stay null and fall back to the
            // execution context below.
            if (ExecutionContext.GetExtension<IInterviewInitState>().IsInInitBlock)
            {
                var screenRenderer = ExecutionContext.GetExtension<IScreenRenderer>();
                if (screenRenderer != null)
                {
                    (template, theme) = screenRenderer.GetDefaultTemplate();
                    // Turning a null renderer theme into an empty string stops the fallback to
                    // ThemeName in Build, so such a screen gets an empty theme.
                    theme = theme ?? string.Empty;
                }
            }
            
            // Template falls back to TemplateName when no renderer template was set. Theme is
            // upper-cased invariantly, so "dark" becomes "DARK". StandardButtons localizes every
            // ButtonDefinition, whatever the segments hold. The matrix settings are copied into a
            // new object, not shared.
            return new Screen
                       {
                           ScreenId = this.ScreenId,
                           Buttons = LocalizeButtons(this.Buttons,ExecutionContext).ToList(),
                           StandardButtons = LocalizeButtons(ButtonDefinition.All,ExecutionContext).ToList(),
                           PreviousSegments = this.PreviousSegments,
                           ActiveSegments = this.BuildAllActiveSegments().ToList(),
                           TextDirection = this.ExecutionContext.IsRightToLeft ? "RTL" : "LTR",
                           Template = this.ExecutionContext.MakeFullTemplateName(template ?? ExecutionContext.TemplateName),
                           Theme = (theme ?? this.ExecutionContext.ThemeName ?? string.Empty).ToUpperInvariant(),
                           ErrorMessages = this.ErrorMessages,
                           Styles = this.ExecutionContext.Styles,
                           ContainsMatrix = this.ContainsMatrix,
                           MatrixExtensions = new TordeRia.Nfield.InterviewEngine.MatrixExtensions()
                           {
                               Directive = this.MatrixExtensions.Directive,
                               Options = this.MatrixExtensions.Options,
                               ContainsMatrix = this.MatrixExtensions.ContainsMatrix
                           }
                       };
        }

        private IEnumerable<Segment> BuildAllActiveSegments()
        {
            // ToList builds every segment at once, in the order the segments were added.
            return _segmentBuilders.Select(BuildSegment).ToList();
        }

        private static Segment BuildSegment(ISegmentBuilder segmentBuilder)
        {
            var segment = segmentBuilder.Build();
            // Every built segment is marked active. PreviousSegments are passed on as they were
            // set.
            segment.IsActive = true;
            return segment;
        }

        #endregion

        public IEnumerable<ISegmentBuilder> AllSegmentBuilders
        {
            get { return _segmentBuilders; }
        }

        private IEnumerable<Button> LocalizeButtons(IEnumerable<ButtonDefinition> buttons, IExecutionContext context)
        {
            Ensure.ArgumentNotNull(context, "context");
            // The language is read once and used for every button. The Select is lazy, but Build
            // calls ToList on it right away.
            var languageName = VariableValuesHelper.CurrentLanguage;
            return buttons.Select(button => context.Survey.GetLocalizedButton(button, languageName, ExecutionContext.InterviewType));
        }
    }
    [Binding(typeof(IScreenBuilderFactory), Behavior = BindingBehavior.Singleton)]
    internal class ScreenBuilderFactory : IScreenBuilderFactory
    {
        private readonly Func<ScreenBuilder> _factory;

        public ScreenBuilderFactory(Func<ScreenBuilder> factory)
        {
            Ensure.ArgumentNotNull(factory, "factory");
            _factory = factory;
        }

        public IScreenBuilder CreateScreenBuilder(string screenId)
        {
            // ScreenId has an internal setter, and this factory assigns it right after creation.
            var screenBuilder = _factory();
            screenBuilder.ScreenId = screenId;
            return screenBuilder;
        }
    }
}
