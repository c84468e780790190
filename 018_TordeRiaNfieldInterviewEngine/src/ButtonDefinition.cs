/*
 * Defines the six predefined navigation buttons (Back, Next, Clear, Close, Start, Pause) as shared
 * static instances, and lets callers create extra ones through CreateUserButton. A button's
 * identity is its Name, compared ordinally. Equality, hashing, ToString and the == and !=
 * operators all work from Name, so separate instances with the same name compare equal. Implicit
 * conversions let a button stand in where a string is expected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TordeRia.Nfield.InterviewEngine
{
    public class  ButtonDefinition
    {
        /// <summary>
        /// Each predefined instance is shared by the whole process, but its setters are private, so
        /// outside code cannot change Name or DefaultText after creation.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        static public readonly ButtonDefinition Back = new ButtonDefinition{Name = "Back",  DefaultText = "Back"};
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        static public readonly ButtonDefinition Next = new ButtonDefinition{Name = "Next",  DefaultText = "Next"};
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        static public readonly ButtonDefinition Clear= new ButtonDefinition{Name = "Clear", DefaultText = "Clear"};
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        static public readonly ButtonDefinition Close= new ButtonDefinition{Name = "Close", DefaultText = "Close"};

        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        static public readonly ButtonDefinition Start= new ButtonDefinition{Name = "Start",  DefaultText = "Start"};
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        static public readonly ButtonDefinition Pause = new ButtonDefinition { Name = "Pause", DefaultText = "Pause" };

        /// <summary>
        /// Enumerates Next, Back, Clear, Start and Pause in that order; Close is not in the array.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        static  public readonly IEnumerable<ButtonDefinition> All =new[] { Next, Back, Clear, Start, Pause };


        /// <summary>
        /// Name is the identity used by equality, hashing and ToString; DefaultText is display text
        /// only and plays no part in comparisons.
        /// </summary>
        public String Name { get; private set; }
        public String DefaultText { get; private set; }

        /// <summary>
        /// Creates a button with the name and text of your choice.
        /// Use it for extra user Defined buttons
        /// </summary>

        public static ButtonDefinition CreateUserButton(String name, String text)
        {
            // A user button named "Next" compares equal to ButtonDefinition.Next even if its text
            // differs, because only Name is compared.
            var b = new ButtonDefinition();
            
            b.Name = name;
            b.DefaultText = text;

            return b;
        }
        
        #region overrides

        public override int GetHashCode()
        {
            // Hashing on Name alone keeps hashing consistent with Equals, so same-named instances
            // collide as dictionary keys.
            return Name.GetHashCode();
        }

        public override bool Equals(Object obj)
        {
            // Compares against obj.ToString(), so any object whose string form matches Name
            // ordinally counts as equal: Next.Equals("Next") is true, Next.Equals("next") is
            // false.
            return (obj != null) && Name.Equals(obj.ToString(),StringComparison.Ordinal);
        }

        public bool Equals(ButtonDefinition other)
        {
            return (other != null) && Name.Equals(other.Name, StringComparison.Ordinal);
        }

        public override String ToString()
        {
            return Name;
        }
        
        /// <summary>
        /// Compares the names of buttons, also compares reference to null and source object
        /// </summary>
        /// <param name="this">The object being operated on</param>
        /// <param name="other">The other object being compared to</param>
        /// <returns>True if the objects are the same or both are null</returns>
        public static bool operator ==(ButtonDefinition @this, ButtonDefinition other)
        {
            // If both sides are null or are the same instance, the result is true. A null left
            // side against a non-null right side gives false. Otherwise Equals(ButtonDefinition)
            // decides, and it returns false for a null right side.
            return
                ( ReferenceEquals(@this,other) )
                || (
                        !ReferenceEquals(@this, null)
                        && @this.Equals(other)
                    );
        }

        public static bool operator !=(ButtonDefinition @this, ButtonDefinition other)
        {
            return !(@this == other);
        }

        
        public static implicit operator ButtonDefinition(String name)
        {
            return Find(name);
        }

        public static implicit operator ButtonDefinition(Button button)
        {
            return (button != null) ? Find(button.Name) : null;
        }
        

        /// <summary>
        /// A null button converts to String.Empty rather than null.
        /// </summary>
        public static implicit operator String(ButtonDefinition button)
        {
            return (button != null) ? button.ToString() : String.Empty;
        }
        
        static private ButtonDefinition Find(String name)
        {
            TordeRia.Unused.Parameter(name);

            return null;
        }
        #endregion

    }
}
