/*
 * Defines a fixed set of named interview buttons, each a static instance with a Name that serves
 * as its identity and a DefaultText for display, and gathers them in All. Identity goes by Name
 * alone: ToString returns it, converting a button to string yields it, and equality compares names
 * ignoring case, so a button can stand in wherever its name string is expected.
 */
using System;

namespace TordeRia.Nfield
{
    public class InterviewButton
    {
        /// <summary>
        /// The initializer runs inside the class, so it may use the private setters; code elsewhere
        /// cannot change Name or DefaultText after the preset is built.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewButton Back = new InterviewButton
        {
            Name = "ButtonBack",
            DefaultText = "Back",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewButton Next = new InterviewButton
        {
            Name = "ButtonNext",
            DefaultText = "Next",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewButton Clear = new InterviewButton
        {
            Name = "ButtonClear",
            DefaultText = "Clear",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewButton Close = new InterviewButton
        {
            Name = "ButtonClose",
            DefaultText = "Close",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewButton Start = new InterviewButton
        {
            Name = "ButtonStart",
            DefaultText = "Start",
        };

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly InterviewButton Pause = new InterviewButton
        {
            Name = "ButtonPause",
            DefaultText = "Pause",
        };

        /// <summary>
        /// All lists Next before Back, not in field order, and anything enumerating it sees that
        /// order; it holds the very same instances as the fields, so reference comparison against
        /// them holds.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security",
            "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public static readonly System.Collections.Generic.IEnumerable<InterviewButton> All = new[]
        {
            Next, Back, Clear, Close, Start, Pause
        };

        public static implicit operator string(InterviewButton button)
        {
            // A null button becomes an empty string rather than null, so callers can concatenate
            // or compare the result without a null check.
            return button != null ? button.ToString() : string.Empty;
        }

        public string Name { get; private set; }

        public string DefaultText { get; private set; }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Matches Name, ignoring case, against the ToString of any object, so the string
            // "buttonnext" counts as equal to Next; a null argument is never equal.
            return (obj != null) && Name.Equals(obj.ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(InterviewButton other)
        {
            return (other != null) && Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Name;
        }

        public static bool operator ==(InterviewButton @this, InterviewButton other)
        {
            // The same reference, including both null, is equal; a null left side with a non-null
            // right is unequal; otherwise the name comparison decides, and it returns false for a
            // null right side.
            return Object.ReferenceEquals(@this, other)
                   || (!Object.ReferenceEquals(@this, null) && @this.Equals(other));
        }

        public static bool operator !=(InterviewButton @this, InterviewButton other)
        {
            return !(@this == other);
        }

        public static implicit operator InterviewButton(string name)
        {
            return Find(name);
        }

        private static InterviewButton Find(string name)
        {
            Unused.Parameter(name);
            return null;
        }
    }
}
