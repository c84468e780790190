using System;
using System.Collections.Generic;
using TordeRia.Nfield.InterviewEngine.InterviewExecution;

namespace TordeRia.Nfield.InterviewEngine.Expression
{
    internal abstract class ExpressionEvaluatorResultBase : IExpressionEvaluatorResult, IComparable<IExpressionEvaluatorResult>
    {
        public abstract double ToDouble();

        public abstract bool ToBoolean();

        public virtual int ToRoundedInt32()
        {
            // Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5 gives 4.
            return (int) Math.Round(ToDouble());
        }

        public virtual IEnumerable<int> Values
        {
            get
            {
                // A defined result yields its truncated number as its one code, so 3.9 gives 3; an
                // undefined result yields none.
                if (IsDefined)
                    yield return (int) ToDouble();
            }
        }

        public virtual IEnumerable<int> GetValues(Func<string, int> idToCode)
        {
            // The base ignores the id-to-code mapping; IdEvaluatorResult overrides this method to
            // use it.
            return Values;
        }

        public virtual bool IsDefined
        {
            get { return !IsInterviewDependent; }
            // The setter does nothing here, so IsDefined simply mirrors IsInterviewDependent
            // unless a subclass overrides the property.
            protected set
            {
            }
        }

        public virtual int QuestionNumber
        {
            // Truncates toward zero, so 4.7 gives question 4.
            get { return (int) ToDouble(); }
        }

        public virtual string QuestionId { get; }

        public bool IsInterviewDependent { get; protected internal set; }

        public abstract string JavaScriptRepresentation { get; }

        #region Implementation of IComparable<in IExpressionEvaluatorResult>

        public virtual int CompareTo(IExpressionEvaluatorResult other)
        {
            if (other != null)
            {
                return ToDouble().CompareTo(other.ToDouble());
            }
            // Any result sorts after null.
            return 1;
        }

        #endregion Implementation of IComparable<in IExpressionEvaluatorResult>

        #region Equality and comparing

        private static int Compare(ExpressionEvaluatorResultBase left, ExpressionEvaluatorResultBase right)
        {
            if (ReferenceEquals(left, right)) return 0;
            // Null sorts before any result. A non-null left with a null right reaches CompareTo,
            // which returns 1.
            if (left == null) return -1;
            return left.CompareTo(right);
        }

        public override bool Equals(object obj)
        {
            var evaluatorResult = obj as IExpressionEvaluatorResult;
            if (evaluatorResult == null) return false;
            return CompareTo(evaluatorResult) == 0;
        }

        public override int GetHashCode()
        {
            // Hashing the same double that Equals compares keeps hashes consistent with equality.
            return ToDouble().GetHashCode();
        }

        public static bool operator ==(ExpressionEvaluatorResultBase left, ExpressionEvaluatorResultBase right)
        {
            if (ReferenceEquals(left, null)) return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        public static bool operator !=(ExpressionEvaluatorResultBase left, ExpressionEvaluatorResultBase right)
        {
            return !(left == right);
        }

        public static bool operator <(ExpressionEvaluatorResultBase left, ExpressionEvaluatorResultBase right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(ExpressionEvaluatorResultBase left, ExpressionEvaluatorResultBase right)
        {
            return Compare(left, right) > 0;
        }

        #endregion
    }
}
