/*
 * Turns engine variables into data map objects and supplies helpers that build names, field
 * strings and code texts for the fixed-column export. CreateMap and CreateExtendedMap walk the
 * variables depth first: CreateDataMapVariables recurses into sub variables, and
 * MapToDataMapQuestion turns each leaf into a question with its answers, type and table
 * membership. CreateExtendedMap also builds table lists from the top-level variables, where
 * CreateOrUpdateTableList keeps one list per table or grid name and adds each iteration number
 * once. The remaining public helpers read one variable and its codes; FindCode throws
 * EngineException when a requested code is absent.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Nfield.DataMap.EngineDataMap;

namespace Nfield.DataMap.Extensions
{
    public static class EngineVariableExtensions
    {
        /// <summary>
        /// Gets the position in the export
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <returns>Returns the position in the export</returns>
        public static int OrderPosition(this EngineVariable variable)
        {
            // A positive Position wins; otherwise MultiPosition is used, floored at zero. For
            // example, Position 0 with MultiPosition 7 gives 7, and both negative gives 0.
            return variable.Position > 0 ? variable.Position : System.Math.Max(variable.MultiPosition, 0);
        }

        /// <summary>
        /// Creates a DataMap which is a flat list of questions. Tables will be included as part of question texts.
        /// </summary>
        /// <param name="engineVariables">The engine variables.</param>
        /// <returns>
        /// Returns a flat list DataMapQuestion.
        /// </returns>
        public static IEnumerable<DataMapQuestion> CreateMap(this IEnumerable<EngineVariable> engineVariables)
        {
            // Goes through the same recursive walk as CreateExtendedMap, so both return the same
            // question list for the same input.
            return GetDataMapQuestions(engineVariables);
        }

        /// <summary>
        /// Creates an extended DataMap which contains a list of questions and tables/grids used to output data. Typical use of the result is data export or scripting.
        /// </summary>
        /// <param name="engineVariables">The engine variables.</param>
        /// <returns>
        /// Returns an extended DataMap
        /// </returns>
        public static DataMapModel CreateExtendedMap(this IEnumerable<EngineVariable> engineVariables)
        {
            // Only top-level variables with a table name or a positive grid iteration feed the
            // table lists; sub variables are not examined here.
            var dataMap = new DataMapModel
            {
                TableLists = CreateTableLists(engineVariables.Where(e => !string.IsNullOrEmpty(e.Table) || e.GridIteration > 0)),
                Questions = GetDataMapQuestions(engineVariables)
            };

            return dataMap;
        }

        /// <summary>
        /// Creates a data map based on the engine variable and its sub variables.
        /// </summary>
        /// <param name="variable">The engine variable.</param>
        /// <returns>Returns the data map</returns>
        private static IEnumerable<DataMapQuestion> CreateDataMapVariables(this EngineVariable variable)
        {            
            // A non-positive question number drops the variable together with all of its sub
            // variables.
            if (variable.QuestionNumber <= 0)
                return Enumerable.Empty<DataMapQuestion>();

            // Only leaves become questions; a variable with sub variables contributes nothing
            // itself, only the questions of its descendants.
            if (variable.SubVariables.Length == 0)
            {
                return new List<DataMapQuestion>
                {
                    MapToDataMapQuestion(variable)
                };
            }

            // Recursing through GetDataMapQuestions keeps the output in depth-first order.
            return GetDataMapQuestions(variable.SubVariables);
        }

        /// <summary>
        /// Map an export variable from engine to data map
        /// </summary>
        /// <param name="variable">The engine variable.</param>
        /// /// <returns>Returns the data map question.</returns>
        private static DataMapQuestion MapToDataMapQuestion(this EngineVariable variable)
        {
            // HierarchicalQuestionId stays null for variables that are in neither a table nor a
            // grid. Type starts empty and is replaced only if the final question type carries a
            // DataMapTypeAttribute.
            var dataMapQuestion = new DataMapQuestion
            {
                QuestionId = variable.NfieldId,
                HierarchicalQuestionId = string.IsNullOrEmpty(variable.Table) && variable.GridIteration <= 0 ? null : variable.GetQuestionId(), //only set hierarchy path for those questions.
                Type = "",
                Text = variable.QuestionText.RemoveLineFeedsAndMultipleSpaces(),
                Label = variable.Label,
                Alias = variable.Name,
                IsDummy = (variable.Options & (uint)EngineVariableFlags.Dummy) != 0,
                Properties = variable.Properties.ConvertPropertiesToKeyValuePairCollection(variable.TextPool),
                TableItems = variable.GetTableItemsForVariable(),
                Id = variable.Id,
                IdIteration = variable.IdIteration
            };

            // Item-level UI options come first and variable-level options follow; only Scale
            // questions read this list.
            var engineUIOptions = new List<UIOption>(variable.ItemUIOptions.UIOptionsFromString(variable));
            engineUIOptions.AddRange(variable.UIOptions.UIOptionsFromString(variable));

            var variableType = (QuestionType)variable.ODINQuestionType;
            var codesAsButtons = true;
            // A null or empty Codes array becomes an empty array, so the Union below and the
            // Length check never see null.
            var codes = variable.Codes != null && variable.Codes.Length != 0
                ? variable.Codes
                : System.Array.Empty<EngineVariableCode>();

            // Button codes are merged into the regular codes with a set union, which drops
            // duplicates under the code type's default equality. Answers are de-duplicated by code
            // number again further down.
            codes = variable.ButtonCodes != null && variable.ButtonCodes.Length != 0
                ? codes.Union(variable.ButtonCodes).ToArray()
                : codes;

            if (codes.Length != 0)
            {
                // Multiple answers are allowed only when the variable is of the Set type. The flag
                // is set only when there is at least one code.
                dataMapQuestion.AllowsMultipleAnswers = (variable.VariableType == (int)VariableType.Set);

                switch (variableType)
                {
                    // For limited-length text and number questions, only button codes become
                    // answers. The type switches to its "or button" form only when the variable
                    // really has buttons.
                    case QuestionType.TextLimitedLength:
                        codesAsButtons = false;
                        if (variable.HasButtons())
                        {
                            variableType = QuestionType.TextWithLimitedLengthOrButton;
                        }
                        break;
                    case QuestionType.Number:
                        codesAsButtons = false;
                        if( variable.HasButtons())
                        {
                            variableType = QuestionType.NumberOrButton;
                        }
                        break;
                    // Unlimited text keeps codesAsButtons true, so every code becomes an answer,
                    // and the type always becomes the "or button" form once any code exists.
                    case QuestionType.TextUnlimitedLength:
                        variableType = QuestionType.TextWithUnlimitedLengthOrButton;
                        break;
                }

                // A code becomes an answer if all codes count as answers, or if it has the Button
                // flag, or if its code number appears in ButtonCodes.
                var answers = codes
                    .Where(c => (codesAsButtons || (c.Options & (ulong)EngineVariableCodeFlags.Button) != 0)
                                || variable.ButtonCodes != null  && System.Array.Exists(variable.ButtonCodes, x=> x.Code == c.Code))
                    .Select(c => c.MapToDataMapAnswer()).ToList();

                // For Scale questions, answer texts are overwritten by position from the UI
                // options before de-duplication. The replaced texts therefore also apply to
                // answers that Distinct later discards.
                if (variableType == QuestionType.Scale)
                {
                    GetScaleCodeTextFromUIOptions(engineUIOptions, answers, variable);
                }

                // Distinct keeps the first answer for each code string, so a later duplicate code
                // with different text is dropped.
                dataMapQuestion.AvailableAnswers = answers.Distinct(new DistinctDataMapQuestionAnswerComparer()).ToList();
            }
            else
            {
                dataMapQuestion.AllowsMultipleAnswers = false;
                dataMapQuestion.AvailableAnswers = Enumerable.Empty<DataMapQuestionAnswer>();
            }

            // The enum member name is looked up by reflection to read its DataMapTypeAttribute. A
            // member without the attribute leaves Type as the empty string.
            var memberInfo = typeof(QuestionType).GetMember(variableType.ToString());
            if (memberInfo.Length > 0)
            {
                var attribute = memberInfo[0].GetFirstAttributeOrDefault<DataMapTypeAttribute>();
                if (attribute != null) dataMapQuestion.Type = attribute.DataMapType;
            }

            return dataMapQuestion;
        }

        /// <summary>
        /// Gets a question identifier consisting of question number and table extension letters
        /// </summary>
        /// <param name="variable">The engine variable</param>
        /// <returns>Returns the question id</returns>
        private static string GetQuestionId(this EngineVariable variable) => $"Q{variable.QuestionNumber}{variable.TableQuestionExtension ?? string.Empty}";

        /// <summary>
        /// Creates the table lists for an engine variable export.
        /// </summary>
        /// <param name="engineVariables">The engine variables for the export.</param>
        /// <returns>Returns a list of tables</returns>
        private static IEnumerable<DataMapTableList> CreateTableLists(this IEnumerable<EngineVariable> engineVariables)
        {
            // Empty input returns quickly, without building any list.
            if (engineVariables == null || !engineVariables.Any())
                return Enumerable.Empty<DataMapTableList>();

            var hasTableExportVariables =
                engineVariables.Any(e => e.GridIteration > 0) ||
                engineVariables.Any(e => !string.IsNullOrEmpty(e.Table));

            if (!hasTableExportVariables)
                return Enumerable.Empty<DataMapTableList>();

            // Table and grid lists share this one list and are matched by name, so a table and a
            // grid id with the same name would merge.
            var grids = new List<DataMapTableList>();

            // Each engineVariable should describe a grid iteration or a table iteration or a parent-table iteration.
            // The loop needs to create the grids of parent-tables, if they do not already exist.
            foreach (var var in engineVariables)
            {
                // Carries the name of the enclosing table down the chain: each parent table gets
                // the previous one as its parent, the variable's own table gets the last parent,
                // and the grid gets the own table, or the last parent if there is no own table.
                string parentTableName = null;
                if (var.ParentTables != null)
                {
                    foreach (var parentTable in var.ParentTables)
                    {
                        CreateOrUpdateTableList(grids, parentTable.Table, parentTable.TableIteration, parentTable.TableLabel, parentTable.TableIterationId, parentTableName, parentTable.Properties, var.TextPool);
                        parentTableName = parentTable.Table;
                    }
                }

                if (!string.IsNullOrEmpty(var.Table))
                {
                    CreateOrUpdateTableList(grids, var.Table, var.TableIteration, var.TableLabel, var.TableIterationId, parentTableName, var.TableProperties, var.TextPool);
                    parentTableName = var.Table;
                }

                if (var.GridIteration > 0)
                {
                    // A grid is keyed by its question id and has no iteration id.
                    CreateOrUpdateTableList(grids, var.GetQuestionId(), var.GridIteration, var.GridIterationLabel, null, parentTableName, var.GridProperties, var.TextPool);
                }
            }

            return grids;
        }

        /// <summary>
        /// Creates or updates a table list and adds new iterations when they occur.
        /// </summary>
        /// <param name="tableLists">The current list of table lists.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="iterationNumber">The iteration number.</param>
        /// <param name="label">The label.</param>
        /// <param name="id">The id.</param>
        /// <param name="parentTableName">Name of the parent table.</param>
        /// <param name="iterationProperties">The properties of the iteration.</param>
        /// <param name="textPool">The text pool.</param>
        private static void CreateOrUpdateTableList(IList<DataMapTableList> tableLists, string tableName, int iterationNumber, string label, string id, string parentTableName, string iterationProperties, IDictionary<string, string> textPool)
        {
            // The first call for a name fixes ParentTableName. Later calls with a different parent
            // for the same name leave it unchanged.
            var tableList = tableLists.FirstOrDefault(x => x.Name == tableName);
            if (tableList == null)
            {
                tableLists.Add(
                    new DataMapTableList
                    {
                        Name = tableName,
                        ParentTableName = parentTableName,
                        Items = new List<DataMapTableListItem> {
                                new DataMapTableListItem { IterationNumber = iterationNumber,
                                                           Label = label,
                                                           Id = id,
                                                           Properties = iterationProperties.ConvertPropertiesToKeyValuePairCollection(textPool)
                                }
                            }
                    });
            }
            else
            {
                // An iteration number already present is skipped, so the label, id and properties
                // seen first for that iteration are the ones kept.
                if (!tableList.Items.Any(x => x.IterationNumber == iterationNumber))
                {
                    // Items is an IEnumerable, so a new list is built and assigned back rather
                    // than relying on the existing instance being mutable.
                    var newItems = tableList.Items.ToList();
                    newItems.Add(new DataMapTableListItem { IterationNumber = iterationNumber,
                                                            Label = label,
                                                            Id = id,
                                                            Properties = iterationProperties.ConvertPropertiesToKeyValuePairCollection(textPool)
                    });
                    tableList.Items = newItems;
                }
            }
        }

        /// <summary>
        /// Gets the tables and grids the variable belongs to.
        /// </summary>
        /// <param name="variable">The engine variable.</param>
        /// <returns>Returns the table and grid items</returns>
        private static IEnumerable<DataMapQuestionTableListItem> GetTableItemsForVariable(this EngineVariable variable)
        {
            // Returns null only when there is no table and the grid iteration is negative. A grid
            // iteration of zero without a table yields an empty list.
            if (string.IsNullOrEmpty(variable.Table) && variable.GridIteration < 0)
            {
                return null;
            }

            // Entries go from the outermost context inward: parent tables in their listed order,
            // then the own table, then the grid, the same order CreateTableLists uses.
            var result = new List<DataMapQuestionTableListItem>();            
            if (variable.ParentTables != null && variable.ParentTables.Any())
            {
                result.AddRange(variable.ParentTables.Select(x => new DataMapQuestionTableListItem { TableName = x.Table, IterationNumber = x.TableIteration }));
            }

            if (!string.IsNullOrEmpty(variable.Table))
            {
                result.Add(new DataMapQuestionTableListItem { TableName = variable.Table, IterationNumber = variable.TableIteration });
            }

            if (variable.GridIteration > 0)
            {
                result.Add(new DataMapQuestionTableListItem { TableName = variable.GetQuestionId(), IterationNumber = variable.GridIteration });
            }

            return result;
        }

        /// <summary>
        /// Read AddedInfo values from UIOptions and use it as answer texts. This only applies for Scale questions to get texts for up to 15 scale points.
        /// </summary>
        /// <param name="uiOptions">The UI options.</param>
        /// <param name="answers">The question answers.</param>
        /// <param name="engineVariable">The engine variable.</param>
        private static void GetScaleCodeTextFromUIOptions(IEnumerable<UIOption> uiOptions, IEnumerable<DataMapQuestionAnswer> answers, EngineVariable engineVariable)
        {
            // The texts are paired with the answers by position, so the first text goes to the
            // first answer. With 5 texts and 7 answers, the last 2 answers keep their code texts,
            // and texts beyond the answer count are ignored.
            var scaleCodeTexts = uiOptions.GetScaleCodeTextFromUIOptions(engineVariable);

            var i = 0;
            foreach (var answer in answers)
            {
                if (i >= scaleCodeTexts.Length)
                    break;

                // Each trimmed text is passed to the variable's text pool, and the value returned
                // by GetOrAddText becomes the answer value.
                answer.Value = engineVariable.TextPool.GetOrAddText(scaleCodeTexts[i++].Trim());
            }
        }

        /// <summary>
        /// Gets the DataMap questions from the engine variables.
        /// </summary>
        /// <param name="engineVariables">The engine variables.</param>
        /// <returns>Returns a list of the data map questions</returns>
        private static IEnumerable<DataMapQuestion> GetDataMapQuestions(IEnumerable<EngineVariable> engineVariables)
        {
            // ToList runs the whole recursive mapping at once, so later enumeration does not redo
            // it.
            return engineVariables.SelectMany(v => v.CreateDataMapVariables()).ToList();
        }

        /// <summary>
        /// Determines whether the variable has codes (including its sub variables).
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <returns>
        ///   <c>true</c> if the specified variable has codes; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasCodes(this EngineVariable variable)
        {
            // Only the direct sub variables are checked, not deeper levels, and Codes is read
            // without a null check.
            if (variable.Codes.Length > 0)
                return true;

            foreach (var subVariable in variable.SubVariables)
            {
                if (subVariable.Codes.Length > 0)
                    return true;
            }

            return false;
        }

        public static bool IsOpenCodeVar(this EngineVariable var, EngineVariable subVar)
        {
            // Two variables match when they share position, length and variable type.
            return ((var.Position == subVar.Position) && (var.Length == subVar.Length) && (var.VariableType == subVar.VariableType));
        }

        public static string TypeString(this EngineVariable variable, VarType vType)
        {
            // Any kind other than Open is reported as single. For Open, a Set of length zero and
            // unlisted variable types both give an empty string.
            if (vType != VarType.Open)
            {
                return "*SNG";
            }
            switch (variable.VariableType)
            {
                case (int)VariableType.Single:
                    return "*SNG";
                case (int)VariableType.Set:
                    if (variable.Length != 0)
                    {
                        return "*MV";
                    }
                    break;
                case (int)VariableType.Text:
                    return "*TEK";
            }
            return string.Empty;
        }

        public static int GetFraction(this EngineVariable variable, bool forOrderVariable)
        {
            // A Set variable reports -1 (no fraction) unless the fraction is wanted for an order
            // variable.
            if (!forOrderVariable && variable.VariableType == (int)VariableType.Set)
            {
                return -1;
            }
            return variable.Fraction;
        }

        public static string FieldString(this EngineVariable variable)
        {
            // A position or length of -1 means there is no field, so an empty string is returned.
            if (variable.Position == -1 || variable.Length == -1)
                return "";

            var fractionString = string.Empty;

            var length = variable.Length;
            var fraction = variable.GetFraction(false);

            // The fraction digits are taken out of the total length. Position 10, length 6 and
            // fraction 2 give "10L4.2"; a Set variable ignores its fraction and would give "10L6".
            if (fraction > 0)
            {
                fractionString = string.Format(CultureInfo.InvariantCulture, ".{0}", fraction);
                length -= fraction;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}L{1}{2}", variable.Position, length, fractionString);
        }

        public static string VariableName(this EngineVariable variable, VarType vType, int number, int extraVarNr)
        {
            // Internal variables all get the same fixed name, with no suffixes.
            if (variable.VariableType == (int)VariableType.Internal)
            {
                return "CONJOINT_VAR";
            }

            var name = new StringBuilder();
            // Without a name, the question number is used: QuestionNumber 4 gives "V4".
            if (string.IsNullOrEmpty(variable.Name))
            {
                name.AppendFormat(CultureInfo.InvariantCulture, "V{0}", variable.QuestionNumber);
            }
            else
            {
                name.Append(variable.Name);
            }

            if (variable.SequenceNumber != -1)
            {
                name.AppendFormat(CultureInfo.InvariantCulture, "_{0}", variable.SequenceNumber);
            }

            // Suffixes are added in a fixed order: sequence number, then the kind or number, then
            // the extra number. Name "Q1", sequence -1, Order kind, number 3 and extra -1 give
            // "Q1_O3". In the default case, a number of -1 adds nothing.
            switch (vType)
            {
                    case VarType.Random: name.AppendFormat(CultureInfo.InvariantCulture, "_R{0}", number);
                    break;
                case VarType.Order:
                    name.AppendFormat(CultureInfo.InvariantCulture, "_O{0}", number);
                    break;
                case VarType.Button:
                    name.Append("_B");
                    break;
                default:
                    if (number != -1)
                    {
                        name.AppendFormat(CultureInfo.InvariantCulture, "_{0}", number);
                    }
                    break;
            }

            if (extraVarNr != -1)
            {
                name.AppendFormat(CultureInfo.InvariantCulture, "_{0}", extraVarNr);
            }

            return name.ToString();
        }
        public static string CodeText(this EngineVariable variable, FilterCreateContext context, int odinCode)
        {
            // FindCode throws EngineException when no code matches. SingleOrDefault also throws if
            // more than one code has the same number.
            var code = FindCode(variable, odinCode).Code;

            var text = new StringBuilder();
            // Text preference: the alpha text cut to the variable length (for Text variables
            // only), then the code text, then "Code N" when UseCodeN is on. If all of these are
            // empty, the bare code number is used.
            if (!string.IsNullOrWhiteSpace(code.AlphaText) && variable.VariableType == (int)VariableType.Text)
            {
                text.Append(code.AlphaText.SafeSubstring(0, variable.Length));
            }
            else if (!string.IsNullOrWhiteSpace(code.CodeText))
            {
                text.Append(code.CodeText);
            }
            else if (context.ExportArguments.UseCodeN)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "Code {0}", code.Code);
            }

            // An empty result falls back to the number. Otherwise surrounding whitespace is
            // trimmed in place through the StringBuilder helpers.
            if (text.Length == 0)
            {
                text.Append(code.Code);
            }
            else
            {
                text.TrimLeft();
                text.TrimRight();
            }

            return text.ToString();
        }

        public static int DianaCode(this EngineVariable variable, int odinCode)
        {
            // Returns the code's one-based position in Codes. With codes 5, 9 and 12, code 9 gives
            // 2.
            return FindCode(variable, odinCode).Index;
        }

        public static int MaxCodeLength(this EngineVariable variable)
        {
            // Non-Set variables return their length directly. For Set variables the result is a
            // digit count.
            if (variable.VariableType != (int)VariableType.Set)
            {
                return variable.Length;
            }

            var length = variable.Length;
            var fraction = variable.GetFraction(true);

            // A Set variable of length zero with a fraction returns the fraction unchanged.
            if (length == 0 && fraction > 0)
            {
                return fraction;
            }

            // Otherwise the highest code is used: codes up to 120 give "120", so 3. A non-zero
            // length 15 gives "15", so 2.
            if (length == 0 && variable.Codes.Any())
            {
                length = variable.Codes.Max(c => c.Code);
            }

            return $"{length}".Length;
        }

        public static int CumulativeMaxCodeLength(this EngineVariable variable)
        {
            // The maximum is taken over the variable and its direct sub variables only.
            var max = variable.MaxCodeLength();

            foreach (var subVariable in variable.SubVariables)
            {
                var potentialMax = subVariable.MaxCodeLength();
                if (potentialMax > max)
                {
                    max = potentialMax;
                }
            }

            return max;
        }

        public static bool ShouldWriteToNfsExport(this EngineVariable variable, NfsExportArguments arguments)
        {
            // Null and Dummy variables are dropped unless the arguments include them; when
            // included, they still go through the Textless and Unused check.
            if ((variable.Options & (uint)(EngineVariableFlags.Null | EngineVariableFlags.Dummy)) != 0)
            {
                if (!arguments.IncludeNullFilterAndDummyQuestions) return false;
            }

            // A Textless or Unused variable is written only if IncludeTextlessAndUnusedQuestions
            // is set. Both switches default to true.
            if ((variable.Options & ((uint)EngineVariableFlags.Textless | (uint)EngineVariableFlags.Unused)) > 0)
            {
                return arguments.IncludeTextlessAndUnusedQuestions;
            }

            return true;
        }

        private static bool HasButtons(this EngineVariable variable)
        {
            // Counts as having buttons if any regular code has the Button flag or ButtonCodes is
            // non-empty.
            return  (variable.Codes != null && System.Array.Exists(variable.Codes, c => (c.Options & (ulong)EngineVariableCodeFlags.Button) != 0)) ||
                (variable.ButtonCodes != null && variable.ButtonCodes.Length != 0);
        }
        /// <summary>
        /// Pairs a code with its one-based position so that DianaCode and CodeText share one
        /// lookup.
        /// </summary>
        class CodeAndIndex
        {
            public EngineVariableCode Code { get; set; }
            public int Index { get; set; }
        }
        private static CodeAndIndex FindCode(EngineVariable variable, int code)
        {
            // Index is i + 1, making positions one-based.
            var result = variable.Codes
                .Select((c, i) => new CodeAndIndex { Code = c, Index = i + 1 })
                .SingleOrDefault(c => c.Code.Code == code);

            if (result == null)
                throw new EngineException(string.Format(CultureInfo.InvariantCulture, "Unknown code {0} in filter", code));

            return result;
        }
    }
}
