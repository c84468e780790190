/*
 * Holds one variable value: either a scalar, or an array of element variables numbered from 1.
 * Only the array indexer's setter changes an instance after construction, so updating a scalar
 * means replacing the Variable object.
 */
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.Extensions;
using TordeRia.Nfield.InterviewEngine.QuickCode;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    class Variable : IVariable
    {
        /// <summary>
        /// Marker object that VariableTable.ResetVariables assigns to scalar sample-data variables.
        /// </summary>
        public static readonly object InterviewDependentValue = new object();

        public static IEnumerable<object> InterviewDependentValues
        {
            get { yield return InterviewDependentValue; }
        }

        readonly object _value;
        readonly int _index;

        public Variable(int arrayLength, int index, object value)
        {
            // For arrays, each element gets Index i + 1 and the same initial value, so arrayLength
            // 3 gives elements with indices 1, 2 and 3. The container keeps Index 0 and
            // IsInterviewDependent false.
            if (arrayLength > 0)
            {
                var arrayVariable = new IVariable[arrayLength];
                for (int i = 0; i < arrayLength; i++)
                {
                    arrayVariable[i] = new Variable(0, i + 1, value);
                }

                _value = arrayVariable;
            }
            else
            {
                _value = value;
                _index = index;
                IsInterviewDependent = _value.IsInterviewDependent();
            }
        }

        public object Value
        {
            get { return _value; }
        }

        public IVariable this[int index]
        {
            // Valid only on array variables. Indexing is one-based, so this[1] reads slot 0.
            get { return ((IVariable[])_value)[index-1]; }
            set { ((IVariable[])_value)[index-1] = value; } 
        }

        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// The element count for arrays and 0 for scalars; VariableTable uses this to tell the two
        /// apart.
        /// </summary>
        public int MaxIndex
        {
            get
            {
                var arrayElements = _value as IVariable[];

                return arrayElements != null ? arrayElements.Length : 0;
            }
        }

        public bool IsInterviewDependent { get; private set; }
    }
}
