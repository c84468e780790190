/*
 * Collects the parts of each questionnaire item a caller reports (header, categories, button
 * codes, constraints, texts, filters and table or repeat context) and turns them into
 * EngineVariable records. A caller opens an item with AddQuestion or AddFormItem and fills it
 * through the Add and Set methods. Build then finishes the pending variable through BuildQuestion
 * or BuildFormItem, both of which end in BuildCurrent; it copies the gathered lists onto the
 * variable and empties them. ClearVariables resets per-question state, while done ids, sequence
 * counters, tables, repeats, decisions and the mode stack carry over. A stack of
 * DataMapBuilderMode flags marks scopes such as unreachable code, and that decides whether a
 * finished variable is set aside as not used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Nfield.DataMap.EngineDataMap;
using TordeRia.Nfield.InterviewEngine.DependencyInjection;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;
using TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation;
using TordeRia.Nfield.InterviewEngine.QuickCode;
using TordeRia.Nfield.InterviewEngine.QuickCode.Implementation;

namespace TordeRia.Nfield.InterviewEngine.Builders.DataMap
{
	/// <summary>
	/// Registered as one of possibly several execution-context extensions; ResetAsync uses the
	/// inherited ExecutionContext to reach the IPosition extension.
	/// </summary>
	[Binding(typeof(IExecutionContextExtension), AllowMultipleBindings = true)]
	internal class DataMapBuilder : ExecutionContextExtensionBase<IDataMapBuilder>, IDataMapBuilder
	{
		/// <summary>
		/// Categories of the pending variable; BuildCurrent copies them onto it and then empties
		/// the list, so they never carry into the next variable.
		/// </summary>
		private readonly List<EngineVariableCode> _engineVariableCodes = new List<EngineVariableCode>();
		/// <summary>
		/// Codes from AddUseButtonsCode, kept apart from ordinary categories and written to
		/// ButtonCodes.
		/// </summary>
		private readonly List<EngineVariableCode> _engineVariablesUseButtonsVariableCodes = new List<EngineVariableCode>();
	    private readonly List<EngineVariableConstraint> _engineVariableConstraints = new List<EngineVariableConstraint>();
        /// <summary>
        /// Handed to each EngineVariable created here through its constructor, and emptied after
        /// each variable is built.
        /// </summary>
        private readonly Dictionary<string, string> _textPool = new Dictionary<string, string>();

		/// <summary>
		/// Every table registered by SetTable, keyed by name; BuildTable looks parents up here, so
		/// each parent name must already be registered.
		/// </summary>
		private readonly Dictionary<string, TableBuilderProperties> _tables = new Dictionary<string, TableBuilderProperties>();
	    /// <summary>
	    /// Filled by SaveTable and read back by RestoreTable in last-in, first-out order, so the
	    /// two calls must be paired.
	    /// </summary>
	    private readonly Stack<TableBuilderProperties> _savedTables = new Stack<TableBuilderProperties>();

        /// <summary>
        /// Maps a repeat runtime id to whether it has a table; BuildTableQuestionExtension looks up
        /// id prefixes here, and NotifyRepetition reads the last entry.
        /// </summary>
        private readonly Dictionary<string, bool> _repeats = new Dictionary<string, bool>();

		/// <summary>
		/// Targets for AddText; _currentTextBuilder points at one of them, chosen by the last item,
		/// category or repeat that was opened.
		/// </summary>
		private readonly StringBuilder _codeTextBuilder = new StringBuilder();
		private readonly StringBuilder _questionTextBuilder = new StringBuilder();
	    private readonly StringBuilder _formItemTextBuilder = new StringBuilder();
		private readonly StringBuilder _repeatTextBuilder = new StringBuilder();

	    /// <summary>
	    /// Ids already added; AddQuestion refuses a duplicate, and BuildCurrent frees an id again
	    /// when it sets its variable aside as not used.
	    /// </summary>
	    private readonly HashSet<string> _doneQuestions = new HashSet<string>();
	    /// <summary>
	    /// Variables built in an unreachable scope for question numbers never reported as used; an
	    /// entry leaves the set when a variable with the same NfieldId is created.
	    /// </summary>
	    private readonly HashSet<EngineVariable> _notUsedQuestions = new HashSet<EngineVariable>();
	    /// <summary>
	    /// Question numbers reported through AddUsedQuestion outside unreachable scopes; such a
	    /// variable is kept even when it is built inside an unreachable scope.
	    /// </summary>
	    private readonly HashSet<int> _usedQuestions = new HashSet<int>();

        /// <summary>
        /// Stack of accumulated mode flags; HasMode reads only the top entry.
        /// </summary>
        readonly Stack<DataMapBuilderMode> Mode = new Stack<DataMapBuilderMode>();

        private HashSet<DataMapDecision> Decisions { get; } = new HashSet<DataMapDecision>();

	    /// <summary>
	    /// Per question number, the next sequence value; it starts at 1 the first time a number is
	    /// seen and IncrementSequence advances it.
	    /// </summary>
	    private readonly Dictionary<int, int> _questionSequenceNumber = new Dictionary<int, int>();

		/// <summary>
		/// Names confirmed by NotifyRepetition, or moved in from the two marked sets once a repeat
		/// is known to have a table; IsTracked reads this set.
		/// </summary>
		private readonly HashSet<string> _trackedVariables = new HashSet<string>();
		private readonly HashSet<string> _markedVariables = new HashSet<string>();
		private readonly HashSet<string> _markedVariablesUsingCategoryReference = new HashSet<string>();
		private readonly List<EngineVariable> _engineVariables = new List<EngineVariable>();

		private EngineVariable _currentEngineVariable;
		private EngineVariableCode _engineVariableCode;
		private StringBuilder _currentTextBuilder;
		private TableBuilderProperties _currentTable;

	    /// <summary>
	    /// Line that opened the current unreachable scope; only SetReachable with the same value
	    /// closes it.
	    /// </summary>
	    private int? _unreachableLine;
		private string _trackedVariable;
	    /// <summary>
	    /// Set by a Form question and cleared only by ClearVariables; it switches Build,
	    /// BuildCategory and AddCategory to form-item behaviour.
	    /// </summary>
	    private bool _inFormQuestion;
	    private byte[] _filter;
	    /// <summary>
	    /// Count of grid items built so far for the current form question; ClearVariables resets
	    /// it.
	    /// </summary>
	    private int _gridIteration;

	    /// <summary>
	    /// Options OR-ed into every variable created afterwards, until ClearVariables resets them.
	    /// </summary>
	    private QuestionnaireItemOptions _extraQuestionnaireItemOptions;
		private uint _extraOptions;

	    private string _label;
        private string _uiOption;
        private string _itemUiOption;
        private string _id;

        private string _matrixHeader;
        /// <summary>
        /// Width of each chunk that BuildFormItem cuts from the question text when type-6 items
        /// carry their category texts inline.
        /// </summary>
        private int _itemSpace;

	    /// <summary>
	    /// Returns false and adds nothing when the id was already added. A Form question only turns
	    /// on form mode. It creates its own variable only when its options are exactly
	    /// UseButtonsUsed, and then under the id with "B" appended and with no field position or
	    /// length. Every other type becomes the pending variable with a default sequence number of
	    /// -1.
	    /// </summary>
	    public bool AddQuestion(string id, int number, string name, QuickCodeQuestionType type, IField field, QuestionnaireItemOptions options, bool isWhiteSpace, bool isDummy)
		{
			if (!_doneQuestions.Add(id))
			{
				return false;
			}

			_currentTextBuilder = _questionTextBuilder;

            if (type == QuickCodeQuestionType.Form)
			{
				_inFormQuestion = true;

                if (options == QuestionnaireItemOptions.UseButtonsUsed)
				{
					id += "B";
					field = new Field() { Length = -1, Position = -1}; 
					AddEngineVariable(id, number, name, type, field, options, isWhiteSpace, isDummy, 1);
				}
			}
			else
			{
				AddEngineVariable(id, number, name, type, field, options, isWhiteSpace, isDummy, -1);
			}

			return true;
		}

	    /// <summary>
	    /// Each call first finishes the previous item through BuildFormItem once any variable has
	    /// been collected, so the last item is finished only by Build. The new item becomes the
	    /// pending variable with UseButtonsUsed stripped and a default sequence number of 1.
	    /// </summary>
	    public IDataMapBuilder AddFormItem(string id, int number, string name, QuickCodeQuestionType type, IField field, QuestionnaireItemOptions options, bool isWhiteSpace)
	    {
            if (_engineVariables.Count > 0)
	        {
                BuildFormItem();
            }

            _currentTextBuilder = _formItemTextBuilder;

	        var removeOptions = options & ~QuestionnaireItemOptions.UseButtonsUsed;
            AddEngineVariable(id, number, name, type, field, removeOptions, isWhiteSpace, false, 1);

	        return this;
	    }

	    /// <summary>
	    /// Creates a new variable only when none is pending. Otherwise it overwrites the pending
	    /// one's fields, and QuestionOptions and Options are OR-ed so earlier flags survive.
	    /// </summary>
	    private void AddEngineVariable(string id, int number, string name, QuickCodeQuestionType type, IField field, 
            QuestionnaireItemOptions options, bool isWhiteSpace, bool isDummy, int defaultSequenceNumber)
	    {
	        if (_currentEngineVariable == null)
	        {
	            _currentEngineVariable = new EngineVariable(_textPool);
	            _engineVariables.Add(_currentEngineVariable);

	            // A question built again after being set aside as not used replaces its stale copy
	            // in the not-used set.
	            _notUsedQuestions.RemoveWhere(v => v.NfieldId.Equals(id));
	        }

	        int sequenceNumber;

	        // The first time a number is seen, the default is used and the counter starts at 1.
	        // E.g. for question 5 the sequence is -1 and the counter 1; IncrementSequence(5) then
	        // sets 1 and the counter becomes 2, so a later variable for 5 gets 2.
	        if (!_questionSequenceNumber.TryGetValue(number, out sequenceNumber))
	        {
	            sequenceNumber = defaultSequenceNumber;
	            _questionSequenceNumber[number] = 1;
	        }

            _currentEngineVariable.Name                     = name;
            _currentEngineVariable.Length                   = field.Length;
            _currentEngineVariable.Position                 = field.Position;
            _currentEngineVariable.QuestionNumber           = number;
            _currentEngineVariable.QuestionText             = null;
            _currentEngineVariable.Fraction                 = field.Fraction > 0 ? field.Fraction : -1;
            _currentEngineVariable.ODINQuestionType         = (int)type;
            _currentEngineVariable.QuestionOptions         |= (ulong)options | (ulong)_extraQuestionnaireItemOptions;
            _currentEngineVariable.Options                 |= _extraOptions;
            _currentEngineVariable.VariableType             = QuestionTypeToVariableType(type, options);
            _currentEngineVariable.NfieldId                 = id;
            _currentEngineVariable.MultiPosition            = -1;
            _currentEngineVariable.MultiLength              = -1;
            _currentEngineVariable.Filter                   = _filter;
            _currentEngineVariable.SubsurveyNumber          = 0;
            _currentEngineVariable.SequenceNumber           = sequenceNumber;
            _currentEngineVariable.TableQuestionExtension   = BuildTableQuestionExtension(id);

            if (isWhiteSpace)
            {
                _currentEngineVariable.Options |= (uint)EngineVariableOptions.NoText;
            }

            if (isDummy)
            {
                _currentEngineVariable.Options |= (uint) EngineVariableOptions.IsDummy;
            }

            // Each variable created while a table is current takes the next position in it;
            // BuildTable copies this TableOrder onto the variable.
            if (_currentTable != null)
            {
                _currentTable.TableOrder++;
            }
        }

        /// <summary>
        /// Empties the mode stack and initializes the IPosition extension for the questionnaire if
        /// it has no current position; all other collected state is kept.
        /// </summary>
        public async Task ResetAsync(IQuestionnaire questionnaire)
        {
            Mode.Clear();

            var position = ExecutionContext.GetExtension<IPosition>();

            // ReSharper disable once PossibleNullReferenceException
            if (position.Current == null)
            {
                await position.InitializeAsync(questionnaire, default(CancellationToken));
            }
        }

        /// <summary>
        /// ORs the flags into the top entry rather than pushing a new one; on an empty stack the
        /// mode becomes the only entry.
        /// </summary>
        public IDataMapBuilder AddMode(DataMapBuilderMode mode)
        {
			// Flags allowed only accumulate. Parent flags can't be removed
            DataMapBuilderMode currentMode = Mode.Count == 0 ? mode : Mode.Pop();
            currentMode |= mode;
            
            Mode.Push(currentMode);

            return this;
        }

        /// <summary>
        /// Clears the flags from the top entry only, so entries below it, which PopMode brings
        /// back, still hold them. Does nothing on an empty stack.
        /// </summary>
        public IDataMapBuilder RemoveMode(DataMapBuilderMode mode)
        {
            if (Mode.Count == 0)
            {
                return this;
            }

            var currentMode = Mode.Pop();

            // ReSharper disable once BitwiseOperatorOnEnumWithoutFlags
            currentMode &= ~mode;
            Mode.Push(currentMode);

            return this;
        }

        /// <summary>
        /// Opens a nested scope that inherits only those parent flags also present in filter. E.g.
        /// a parent with UnreachableScope and a filter without it gives the child None. On an empty
        /// stack a None entry is pushed and filter is ignored.
        /// </summary>
        public IDataMapBuilder PushMode(DataMapBuilderMode filter)
        {
            if (Mode.Count == 0)
            {
                Mode.Push(DataMapBuilderMode.None);
            }
            else
            {
                var currentMode = Mode.Peek();
                currentMode &= filter;
                Mode.Push(currentMode);
            }

            return this;
        }

        /// <summary>
        /// Returns the closed scope's flags, or None when the stack is empty.
        /// </summary>
        public DataMapBuilderMode PopMode()
        {
            return Mode.Count == 0 ? DataMapBuilderMode.None : Mode.Pop();
        }

        public bool HasMode(DataMapBuilderMode mode)
        {
            return Mode.Count > 0 && Mode.Peek().HasFlag(mode);
        }
        
        /// <summary>
        /// Each call overwrites the recorded line, so only the latest one can close the scope
        /// later.
        /// </summary>
        public IDataMapBuilder SetUnreachable(int? lineNumber)
        {
            AddMode(DataMapBuilderMode.UnreachableScope);
            _unreachableLine = lineNumber;

            return this;
        }

        /// <summary>
        /// E.g. after SetUnreachable(12), SetReachable(15) changes nothing and SetReachable(12)
        /// clears the flag; two nulls also match.
        /// </summary>
        public IDataMapBuilder SetReachable(int? lineNumber)
        {
            if (lineNumber == _unreachableLine)
            {
                RemoveMode(DataMapBuilderMode.UnreachableScope);
                _unreachableLine = null;
            }

            return this;
        }
        
		/// <summary>
		/// Opens a category and makes it the target of SetCategoryProperties, AddId and
		/// BuildCategory.
		/// </summary>
		public IDataMapBuilder AddCategory(int responseCode, string answerCode, QuestionnaireItemOptions options)
		{
			_engineVariableCode = new EngineVariableCode { Code = responseCode, Options =(ulong) options };

			// A category whose options are exactly But takes its answer code as its text, and text
			// keeps going to the current builder; inside a form question the category is not
			// recorded at all.
			if (options == QuestionnaireItemOptions.But)
			{
			    if (!_inFormQuestion)
			    {
			        _engineVariableCode.CodeText = answerCode;
                    _engineVariableCodes.Add(_engineVariableCode);
                }

				return this;
			}
			
			// Other categories keep the answer code as AlphaText until BuildCategory replaces both
			// texts with the text collected after this call.
			_engineVariableCode.AlphaText = answerCode;

			_engineVariableCodes.Add(_engineVariableCode);

			_currentTextBuilder = _codeTextBuilder;

		    return this;
		}

        /// <summary>
        /// Ignored when no variable is pending; a position of -1 leaves ButtonCodesLength
        /// unchanged.
        /// </summary>
        public IDataMapBuilder AddUseButtons(int position, int length)
		{
			if (_currentEngineVariable != null)
			{
				_currentEngineVariable.ButtonCodesPosition = position;

				if (position != -1)
				{
					_currentEngineVariable.ButtonCodesLength = length;
				}
			}

			return this;
		}

		public IDataMapBuilder AddUseButtonsCode(int responseCode, string responseText, ulong options, string properties)
        {
            _engineVariableCode = new EngineVariableCode { Code = responseCode, CodeText = responseText, Options = options, Properties = properties };
            _engineVariablesUseButtonsVariableCodes.Add(_engineVariableCode);

			return this;
		}

		/// <summary>
		/// Repeat text is collected on its own and placed before the question text by
		/// BuildQuestion, until EndRepeat empties it.
		/// </summary>
		public IDataMapBuilder StartRepeat()
		{
			_repeatTextBuilder.Clear();
			_currentTextBuilder = _repeatTextBuilder;

			return this;
		}

		/// <summary>
		/// Leaves no text target, so AddText needs a new item, category or StartRepeat before it is
		/// used again.
		/// </summary>
		public IDataMapBuilder EndRepeat()
		{
			_currentTextBuilder = null;
			_repeatTextBuilder.Clear();

			return this;
		}

	    public IDataMapBuilder AddText(string text)
	    {
            _currentTextBuilder.Append(text);

	        return this;
	    }

	    public IDataMapBuilder AddLabel(string label)
	    {
	        _label = label;

	        return this;
	    }

        /// <summary>
        /// Blank headers are ignored and the previous one is kept; the stored value ends in ": "
        /// and BuildQuestion puts it first.
        /// </summary>
        public IDataMapBuilder AddMatrixHeaderText(string header)
	    {
            if (!string.IsNullOrWhiteSpace(header))
            {
                _matrixHeader = header + ": ";
            }

	        return this;
	    }

		public IDataMapBuilder SetQuestionProperties(string properties)
		{
			_currentEngineVariable.Properties = properties;

			return this;
		}

        public IDataMapBuilder SetCategoryProperties(string properties)
        {
            _engineVariableCode.Properties = properties;

            return this;
        }

        /// <summary>
        /// Goes to the open category if there is one. Otherwise it is kept for the question and
        /// applied by BuildCurrent only when the variable has the HasId option.
        /// </summary>
        public IDataMapBuilder AddId(string id)
        {
            if (_engineVariableCode != null)
            {
                _engineVariableCode.Id = id;
            }
            else
            {
                _id = id;
            }

            return this;
        }

        public IDataMapBuilder AddConstraint(double minimum, double maximum)
        {
            _engineVariableConstraints.Add(new EngineVariableConstraint { Minimum = minimum, Maximum = maximum });

            return this;
        }

        /// <summary>
        /// With includeMinimum, counts the categories except those whose Options equal the one
        /// value tested. It raises the minimum to at least 1 and caps the maximum at that count, or
        /// uses the field length when none are counted. E.g. four categories with one excluded,
        /// minimum 0 and maximum 5 give 1 to 3. Without includeMinimum only the maximum is set,
        /// capped at the count of all categories.
        /// </summary>
        public IDataMapBuilder AddCodesConstraint(bool includeMinimum, double minimum, double maximum)
        {

            if (includeMinimum)
            {
                var categoryCount = _engineVariableCodes.Count(ev => !ev.Options.Equals(0x1000000000UL));

                _engineVariableConstraints.Add(new EngineVariableConstraint
                {
                    Minimum = Math.Max(1, minimum),
                    Maximum =  categoryCount == 0 ? _currentEngineVariable.Length : Math.Min(categoryCount, maximum)
                });
            }
            else
            {
                _engineVariableConstraints.Add(new EngineVariableConstraint
                {
                    Maximum = Math.Min(_engineVariableCodes.Count, maximum)
                });
            }

            return this;
        }

        /// <summary>
        /// Searches linearly by UniqueId; repeated calls with the same id return the same object,
        /// so its IsVisited state carries over between calls.
        /// </summary>
        public DataMapDecision AddOrGetDecision(string uniqueId)
	    {
	        var result = Decisions.FirstOrDefault(x => x.UniqueId.Equals(uniqueId));

	        if (result == null)
	        {
		        result = new DataMapDecision {UniqueId = uniqueId};

                Decisions.Add(result);
	        }

	        return result;
	    }

	    public IDataMapBuilder RemoveDecision(string uniqueId)
	    {
	        Decisions.RemoveWhere(x => x.UniqueId.Equals(uniqueId));

	        return this;
	    }

	    /// <summary>
	    /// Does nothing for a number AddEngineVariable has not seen; otherwise it stamps the
	    /// pending variable with the stored value and advances the stored value.
	    /// </summary>
	    public IDataMapBuilder IncrementSequence(int questionNumber)
	    {
	        int sequenceNumber;

	        if (_questionSequenceNumber.TryGetValue(questionNumber, out sequenceNumber))
	        {
	            _currentEngineVariable.SequenceNumber = sequenceNumber;
	            _questionSequenceNumber[questionNumber]++;
	        }

	        return this;
        }

	    public IDataMapBuilder SetLineNumber(int lineNumber)
	    {
	        _currentEngineVariable.Line = lineNumber;

	        return this;
	    }

		/// <summary>
		/// Replaces any table registered under the same name.
		/// </summary>
		public IDataMapBuilder SetTable(TableBuilderProperties properties)
		{
			_currentTable = properties;
            _tables[properties.TableName] = properties;

			return this;
		}

        public IDataMapBuilder SaveTable()
        {
            _savedTables.Push(_currentTable);

	        return this;
	    }

        /// <summary>
        /// Needs an earlier SaveTable; popping an empty stack throws InvalidOperationException.
        /// </summary>
        public IDataMapBuilder RestoreTable(string runtimeId)
        {
            _currentTable = _savedTables.Pop();

            // cleanup to allow new registration of runtimeId if new instance is created
            _repeats.Remove(runtimeId);

            return this;
        }

        public string TableName => _currentTable?.TableName;

        /// <summary>
        /// Once a repeat is known to have a table, the variables marked earlier in both marked sets
        /// become tracked.
        /// </summary>
        public IDataMapBuilder SetRepeatHasTable(string runtimeId, bool hasTable)
        {
            _repeats[runtimeId] = hasTable;

            if (hasTable)
            {
                _trackedVariables.UnionWith(_markedVariables);
                _trackedVariables.UnionWith(_markedVariablesUsingCategoryReference);
            }

	        return this;
	    }

	    /// <summary>
	    /// The filter is stamped on each variable created until ClearFilter or ClearVariables.
	    /// isAlwaysFalse replaces the extra option bits instead of adding to them, and a false
	    /// value leaves earlier bits in place.
	    /// </summary>
	    public IDataMapBuilder AddFilter(byte[] filter, bool isAlwaysFalse)
	    {
	        _filter = filter;

	        // Inside a form question, a non-empty filter adds ContainsIf to the question options
	        // of later items.
	        if (_inFormQuestion && _filter.Length > 0)
	        {
	            _extraQuestionnaireItemOptions |= QuestionnaireItemOptions.ContainsIf;
	        }

	        if (isAlwaysFalse)
	        {
				_extraOptions = (uint) EngineVariableOptions.FilterAlwaysFalse;
	        }

	        return this;
	    }

	    /// <summary>
	    /// Copies the current table's name, iteration and order onto the pending variable, keeping
	    /// a label already set on the variable. It also takes a snapshot of each parent table's
	    /// iteration from _tables.
	    /// </summary>
	    private void BuildTable()
	    {
	        if (_currentTable == null) return;

	        _currentEngineVariable.TableLabel = !string.IsNullOrEmpty(_currentEngineVariable.TableLabel) ? _currentEngineVariable.TableLabel : _currentTable.TableDescription.NullIfEmpty();
			_currentEngineVariable.TableIterationId	= _currentTable.TableIterationId.NullIfEmpty();
			_currentEngineVariable.Table = _currentTable.TableName;
			_currentEngineVariable.TableIteration = _currentTable.TableIteration;
			_currentEngineVariable.TableMaxIteration = _currentTable.TableMaxIteration;
			_currentEngineVariable.TableOrder = _currentTable.TableOrder;
			_currentEngineVariable.TableProperties = _currentTable.TableProperties;
            
			var parentTables = new List<EngineVariableTable>();

			foreach (var keyValuePair in _currentTable.Parents)
			{
			    var table = _tables[keyValuePair.Key];
				parentTables.Add(new EngineVariableTable { Table = keyValuePair.Key, TableLabel = keyValuePair.Value, TableIteration = table.TableIteration, TableIterationId = table.TableIterationId, TableMaxIteration = table.TableMaxIteration });
			}

			_currentEngineVariable.ParentTables = parentTables.ToArray();
        }

		/// <summary>
		/// Walks the leading R and S segments of the id and appends a converted form of each one.
		/// If the cumulative prefix is registered as non-repeating, R becomes "_R_" at top level,
		/// or "_" once an enclosing repeat had a table; a repeating segment adds nothing. For an
		/// unregistered segment, S becomes "_R_" when an S comes before the first R in the id,
		/// otherwise "_". E.g. "S1R2Q3" with nothing registered gives "_R_1R2".
		/// </summary>
		private string BuildTableQuestionExtension(string id)
		{
			bool RepeatInSub(string n)
			{
				return n.Contains("S") && n.Contains("R") && n.IndexOf('S') < n.IndexOf('R');
			}

			var extensionBuilder = new StringBuilder();
			var nFieldIdPrefixBuilder = new StringBuilder();
			int endIndex = 0;
			// The pattern allows an empty match, so the match starts at index 0 and its captures
			// are exactly the leading segments; an id starting with any other character yields
			// none, and the result is null.
			var match = Regex.Match(id, @"([RS][\d]+)*", RegexOptions.Compiled);
			var repeatInSub = RepeatInSub(id);
			bool currentRepeats = false;

			foreach (Capture capture in match.Groups[1].Captures)
			{
				nFieldIdPrefixBuilder.Append(capture);

				// Holds only the newly appended segment, while the lookup below uses the whole
				// prefix so far, e.g. "R2" against the key "S1R2".
				string currentSurvey = nFieldIdPrefixBuilder.ToString(endIndex, nFieldIdPrefixBuilder.Length - endIndex);
				endIndex = nFieldIdPrefixBuilder.Length;

				if (_repeats.TryGetValue(nFieldIdPrefixBuilder.ToString(), out bool repeat))
				{
					if (!repeat)
					{
						if (currentRepeats)
						{
							// Second and third sub-level
							extensionBuilder.Append(currentSurvey.Replace("R", "_"));
						}
						else
						{
							// Top level
							extensionBuilder.Append(currentSurvey.Replace("R", "_R_"));
						}

					}

					currentRepeats |= repeat;
				}
				else
				{
					if (repeatInSub)
					{
						// Top level, but not registered yet
						extensionBuilder.Append(currentSurvey.Replace("S", "_R_"));
					}
					else
					{
						// Top level
						extensionBuilder.Append(currentSurvey.Replace("S", "_"));
					}
				}
			}

			return extensionBuilder.Length > 0 ? extensionBuilder.ToString() : null;
		}

	    public IDataMapBuilder AddQuestionOption(QuestionnaireItemOptions option)
	    {
	        _currentEngineVariable.QuestionOptions |= (uint) option;
	        return this;
        }

	    /// <summary>
	    /// Blank options are ignored; the value stays until ClearVariables.
	    /// </summary>
	    public IDataMapBuilder AddUIOption(string option)
	    {
            if (!string.IsNullOrWhiteSpace(option))
            {
                _uiOption = option;
            }

	        return this;
        }

        public IDataMapBuilder AddItemUIOption(string option)
	    {
            if (!string.IsNullOrWhiteSpace(option))
            {
                _itemUiOption = option;
            }

	        return this;
	    }

	    /// <summary>
	    /// Only numbers above zero reported outside an unreachable scope count as used.
	    /// </summary>
	    public IDataMapBuilder AddUsedQuestion(int questionNumber)
	    {
	        if (!HasMode(DataMapBuilderMode.UnreachableScope) && questionNumber > 0)
	        {
	            _usedQuestions.Add(questionNumber);
	        }

            return this;
        }

        public IDataMapBuilder SetFraction(int fraction)
	    {
	        _currentEngineVariable.Fraction = fraction;

	        return this;
	    }

	    public IDataMapBuilder SetMultiField(int position, int length)
	    {
	        _currentEngineVariable.MultiPosition = position;
	        _currentEngineVariable.MultiLength = length;

	        return this;
        }

        /// <summary>
        /// True when no decisions are registered.
        /// </summary>
        public bool AllRoutesVisited() => Decisions.All(x => x.IsVisited);

		/// <summary>
		/// The name stays the subject of NotifyRepetition until it is replaced.
		/// </summary>
		public IDataMapBuilder TrackVariable(string name)
		{
			_trackedVariable = name;

			return this;
		}

        public bool IsTracked(string name) => _trackedVariables.Contains(name);
		public IEnumerable<string> MarkedVariables => _markedVariables; 

		/// <summary>
		/// With no repeat registered, or when the last _repeats entry has a table, the tracked name
		/// is confirmed at once. Otherwise it is only marked, in one of two sets chosen by
		/// UsedInCategoryReference, until SetRepeatHasTable promotes it.
		/// </summary>
		public IDataMapBuilder NotifyRepetition(bool UsedInCategoryReference)
		{
			if (_trackedVariable == null) return this;

		    if (_repeats.Count == 0 || _repeats.Last().Value)
		    {
		        _trackedVariables.Add(_trackedVariable);
		    }
            else
		    {
                if (UsedInCategoryReference)
                {
                    _markedVariablesUsingCategoryReference.Add(_trackedVariable);
                }
                else
                {
                    _markedVariables.Add(_trackedVariable);
                }
		    }

			return this;
		}

        /// <summary>
        /// Drops only the marked sets; confirmed tracked names stay.
        /// </summary>
        public IDataMapBuilder ClearTrackedVariables()
        {
            _markedVariables.Clear();
            _markedVariablesUsingCategoryReference.Clear();

            return this;
        }

        /// <summary>
        /// Resets per-question state: the variable list, form mode, filter, grid count, extra
        /// options, question and category text, label, UI options and id. Done ids, sequence
        /// counters, tables, repeats, decisions and the mode stack carry over. Build returns this
        /// same list, so its result is emptied as well.
        /// </summary>
        public IDataMapBuilder ClearVariables()
	    {
	        _engineVariables.Clear();
	        _inFormQuestion = false;
	        _filter = null;
            _gridIteration = 0;

	        _extraQuestionnaireItemOptions = QuestionnaireItemOptions.None;
	        _extraOptions = 0U;

	        _questionTextBuilder.Clear();
	        _codeTextBuilder.Clear();

	        _label = null;
	        _uiOption = null;
	        _itemUiOption = null;
	        _id = null;

	        _matrixHeader = null;

	        return this;
	    }

        /// <summary>
        /// Closes the open category: its collected text, trimmed at the end and null when empty,
        /// becomes both CodeText and AlphaText. The current builder is emptied whether or not a
        /// category was open, and text goes back to the form item or question builder.
        /// </summary>
        public IDataMapBuilder BuildCategory()
        {
            if (_engineVariableCode != null)
            {
                _engineVariableCode.CodeText = _currentTextBuilder.ToString().TrimEnd().NullIfEmpty();
                _engineVariableCode.AlphaText = _engineVariableCode.CodeText;
                _engineVariableCode = null;
            }

            _currentTextBuilder.Clear();
            _currentTextBuilder = _inFormQuestion ? _formItemTextBuilder : _questionTextBuilder;

	        return this;
	    }

	    private bool HasTable()
	    {
	        return _currentEngineVariable != null && ((QuestionnaireItemOptions) _currentEngineVariable.QuestionOptions).HasFlag(QuestionnaireItemOptions.Table);
	    }

		/// <summary>
		/// Finishes one form item. The question text builder is not cleared here, so every item
		/// sees the whole question text; the item's own text is cleared at the end.
		/// </summary>
		private void BuildFormItem()
        {
            // Build question text
		    var questionText = _questionTextBuilder.ToString();

            // Type 6 keeps only the first line of the question text and of the item text, joined
            // by a newline.
            if (_currentEngineVariable.ODINQuestionType == 6)
		    {
                // Alpha question
                var index = questionText.IndexOf('\n');
		        var formText = _formItemTextBuilder.ToString();
                var formIndex = formText.IndexOf('\n');

                if (formIndex >= 0)
                {
                    formText = formText.Substring(0, formIndex);
                }

                if (index >= 0)
                {
                    questionText = questionText.Substring(0, index);

                    // When the question's first line is blank, the rest of the question text is
                    // cut into chunks of _itemSpace characters, one per category in order,
                    // skipping the newline and both first lines. E.g. the text "\nabcdefghij" with
                    // an empty item line and _itemSpace 5 gives "abcde" and "fghij".
                    if (string.IsNullOrWhiteSpace(questionText))
                    {
                        // Special case Alpha Categories treated as Form items
                        int sequence = 0;

                        foreach (var variableCode in _engineVariableCodes)
                        {
                            variableCode.CodeText = new string(_questionTextBuilder.ToString()
                                .Skip(1 + questionText.Length + formText.Length + sequence)
                                .Take(_itemSpace)
                                .ToArray());

                            sequence += _itemSpace;
                        }
                    }
                }

		        questionText = questionText + "\n" + formText;
		    }
		    else
		    {
		        questionText = questionText + _formItemTextBuilder?.ToString();
                // Table items drop only trailing newlines and keep trailing spaces; other items
                // trim all trailing whitespace.
                questionText = HasTable() ? questionText.TrimEnd('\n') : questionText.TrimEnd();
		    }

			_currentEngineVariable.QuestionText = questionText.NullIfEmpty();

            // Each table item takes the next grid iteration, and every variable collected so far
            // gets the new count as its maximum.
            if (HasTable())
            {
                _currentEngineVariable.GridIterationLabel = _formItemTextBuilder.ToString().RemoveLineFeedsAndMultipleSpaces().NullIfEmpty();
                _currentEngineVariable.GridIteration = ++_gridIteration;

                foreach (var engineVariable in _engineVariables)
                {
                    engineVariable.GridMaxIteration = _gridIteration;
                }
			}

			BuildCurrent();
            _formItemTextBuilder.Clear();
        }

        private void BuildQuestion()
        {
            // Joins the matrix header, repeat text and current text, then collapses line feeds and
            // repeated spaces.
            var questionText = $"{_matrixHeader}{_repeatTextBuilder}{_currentTextBuilder}";

            _currentEngineVariable.QuestionText = questionText.RemoveLineFeedsAndMultipleSpaces().NullIfEmpty();
            BuildCurrent();
        }

        private void BuildCurrent()
        {
            // The stable ordering puts categories without the But flag first, e.g. But, 1, 2
            // becomes 1, 2, But.
            _currentEngineVariable.Codes = _engineVariableCodes
			    .OrderByDescending(x => !((QuestionnaireItemOptions) x.Options).HasFlag(QuestionnaireItemOptions.But))
			    .ToArray();

            _currentEngineVariable.ButtonCodes = _engineVariablesUseButtonsVariableCodes.ToArray();
            _currentEngineVariable.Constraints = _engineVariableConstraints.ToArray();
            _currentEngineVariable.Label = _label;

            if (((QuestionnaireItemOptions)_currentEngineVariable.QuestionOptions).HasFlag(QuestionnaireItemOptions.HasId))
            {
                _currentEngineVariable.Id = _id;
                // IdIteration is the part of NfieldId before the first Q, e.g. "R1Q5" gives "R1".
                _currentEngineVariable.IdIteration = _currentEngineVariable.NfieldId.Split('Q')[0];
            }

            _currentEngineVariable.UIOptions = _uiOption;
            _currentEngineVariable.ItemUIOptions = _itemUiOption;

            // In an unreachable scope, a question number never reported as used is set aside:
            // flagged NotUsed, moved to the not-used set and its id freed for a later add. A
            // counter it started is dropped, and "_R_" markers in its extension become "_".
            if (HasMode(DataMapBuilderMode.UnreachableScope) && !_usedQuestions.Contains(_currentEngineVariable.QuestionNumber))
            {
                _currentEngineVariable.Options |= (uint) EngineVariableOptions.NotUsed;

                _notUsedQuestions.Add(_currentEngineVariable);
                _engineVariables.Remove(_currentEngineVariable);
                _doneQuestions.Remove(_currentEngineVariable.NfieldId);

                if (_currentEngineVariable.SequenceNumber == -1)
                {
                    _questionSequenceNumber.Remove(_currentEngineVariable.QuestionNumber);
                }

                _currentEngineVariable.TableQuestionExtension = _currentEngineVariable.TableQuestionExtension?.Replace("_R_", "_");
            }

            // Outside form mode, a variable with no text is flagged NoText (a Codes variable also
            // needs no categories); a variable that uses buttons is never flagged.
            if (IsWhiteSpaceOnly() && !_inFormQuestion)
            {
                _currentEngineVariable.Options |= (uint)EngineVariableOptions.NoText;
            }

			BuildTable();

            // Emptying the per-variable lists and clearing the pending variable lets the next
            // AddEngineVariable start fresh.
            _engineVariableConstraints.Clear();
			_engineVariableCodes.Clear();
            _engineVariablesUseButtonsVariableCodes.Clear();
            _textPool.Clear();
			_currentEngineVariable = null;
        }

	    private bool IsWhiteSpaceOnly()
	    {
            if (((QuestionnaireItemOptions) _currentEngineVariable.QuestionOptions).HasFlags(QuestionnaireItemOptions.UseButtonsUsed))
            {
                return false;
            }

	        return _currentEngineVariable.ODINQuestionType == (int) QuickCodeQuestionType.Codes ? _currentEngineVariable.Codes.Length == 0 && string.IsNullOrEmpty(_currentEngineVariable.QuestionText) : string.IsNullOrEmpty(_currentEngineVariable.QuestionText);
	    }

		/// <summary>
		/// Expects a pending variable. Returns the same list that ClearVariables empties, including
		/// variables finished earlier in the same question.
		/// </summary>
		public IEnumerable<EngineVariable> Build()
		{
			if (_inFormQuestion)
            {
                BuildFormItem();
			}
			else
            {
                BuildQuestion();
			}

			return _engineVariables;
		}

		/// <summary>
		/// Grows across questions; ClearVariables does not reset it.
		/// </summary>
		public IEnumerable<EngineVariable> GetNotUsedQuestions() => _notUsedQuestions;

	    public IDataMapBuilder SetItemSpacing(int itemSpace)
        {
            _itemSpace = itemSpace;

	        return this;
	    }

        /// <summary>
        /// Codes, Open and Scale map to categorical, or to the multi form when MultipleAnswer is
        /// set; Alpha maps to alphanumeric; every other type, Form included, maps to unknown.
        /// </summary>
        internal static int QuestionTypeToVariableType(QuickCodeQuestionType questionType, QuestionnaireItemOptions options)
		{
		    switch (questionType)
			{
				case QuickCodeQuestionType.Codes:
				case QuickCodeQuestionType.Open:
				case QuickCodeQuestionType.Scale:
					return options.HasFlag(QuestionnaireItemOptions.MultipleAnswer) ? (int)EXWSurveyVariableType.xwVarCatVarMulti : (int) EXWSurveyVariableType.xwVarCatVar;
				case QuickCodeQuestionType.Alpha:
					return (int)EXWSurveyVariableType.xwVarAlphanumeric;
				default:
                    return (int) EXWSurveyVariableType.xwVarUknown;
			}
		}

	    /// <summary>
	    /// Unlike ClearVariables, leaves in place the ContainsIf option that AddFilter may have
	    /// added.
	    /// </summary>
	    public IDataMapBuilder ClearFilter()
	    {
	        _filter = null;
	        _extraOptions = 0U;

	        return this;
	    }
	}
}
