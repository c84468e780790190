/*
 * Holds a scalar value with its index, or for a positive array length an array of scalar Variables
 * addressed through the 1-based indexer.
 */
namespace TordeRia.Nfield.InterviewEngine.InterviewExecution.Implementation
{
    internal class Variable : Interfaces.IVariable
    {
        private readonly object _value;

        private readonly int _index;

        public Variable(int arrayLength, int index, object value)
        {
            // For arrayLength 3 the children get indexes 1, 2 and 3 and the same initial value;
            // the index argument is ignored, so Index stays 0.
            if (arrayLength > 0)
            {
                var valueArray = new Interfaces.IVariable[arrayLength];
                for (var arrayIndex = 0; arrayIndex < arrayLength; arrayIndex++)
                {
                    valueArray[arrayIndex] = new Variable(0, arrayIndex + 1, value);
                }

                _value = valueArray;
            }
            else
            {
                _value = value;
                _index = index;
            }
        }

        public object Value
        {
            get { return _value; }
        }

        public Interfaces.IVariable this[int index]
        {
            // Position 1 reads slot 0; position 0 or past the length throws
            // IndexOutOfRangeException.
            get { return ((Interfaces.IVariable[])_value)[index - 1]; }
            set { ((Interfaces.IVariable[])_value)[index - 1] = value; }
        }

        public int Index
        {
            get
            {
                return _index;
            }
        }
    }
}
