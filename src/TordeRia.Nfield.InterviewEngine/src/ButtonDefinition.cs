/*
 * Turns the engine's built-in interview buttons into lightweight definitions keyed by name, and
 * resolves names, Button objects and InterviewButton objects back to them. The static fields
 * convert their InterviewButton counterparts through the implicit operator. All holds the
 * converted list that every name lookup searches. Equality and hashing use only Name, compared
 * ordinally. Instances made by CreateUserButton are not in All, so looking up their name through a
 * string or a Button gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ProtoBuf;

namespace TordeRia.Nfield.InterviewEngine
{
    /// <summary>
    /// Provides list of available build-in names on buttons exposed by the engine
    /// </summary>
    [PublicAPI]
    [ProtoContract(AsReferenceDefault = true)]
    public sealed class ButtonDefinition : IEquatable<ButtonDefinition>
    {
        [PublicAPI]
        public static readonly ButtonDefinition Back = InterviewButton.Back;

        [PublicAPI]
        public static readonly ButtonDefinition Next = InterviewButton.Next;

        [PublicAPI]
        public static readonly ButtonDefinition Clear = InterviewButton.Clear;

        [PublicAPI]
        public static readonly ButtonDefinition Close = InterviewButton.Close;

        [PublicAPI]
        public static readonly ButtonDefinition Start = InterviewButton.Start;

        [PublicAPI]
        public static readonly ButtonDefinition Pause = InterviewButton.Pause;

        /// <summary>
        /// The list is built once with ToArray, so Find scans a fixed array. Each entry goes
        /// through FromInterviewButton, which strips 'Button' from its name.
        /// </summary>
        [PublicAPI]
        public static readonly IEnumerable<ButtonDefinition> All = InterviewButton.All.Select(b => (ButtonDefinition)b).ToArray();

        /// <summary>
        /// Programmatical name of button
        /// </summary>
        [ProtoMember(1)]
        public string Name { get; private set; }

        /// <summary>
        /// Default text of button
        /// </summary>
        [ProtoMember(2)]
        public string DefaultText { get; private set; }

        /// <summary>
        /// Creates a user defined button instance
        /// </summary>
        /// <param name="name">Name of button to create</param>
        /// <param name="text">Text to appear on button (will show instead of defaults)</param>
        /// <returns>An instance of a <see cref="ButtonDefinition"/></returns>
        public static ButtonDefinition CreateUserButton(string name, string text)
        {
            // The result is never added to All, so later string or Button conversions of this name
            // do not return it.
            return new ButtonDefinition { Name = name, DefaultText = text };
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            // Compares against whatever obj.ToString returns, so another ButtonDefinition matches
            // by its Name and a plain string such as 'Next' matches directly.
            return Name.Equals(obj.ToString(), StringComparison.Ordinal);
        }

        public bool Equals(ButtonDefinition other)
        {
            if (other == null) return false;
            return Name.Equals(other.Name, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return Name;
        }
        public static ButtonDefinition FromInterviewButton(InterviewButton button)
        {
            if (button != null)
            {
                // Every 'Button' substring is removed from the name, e.g. 'NextButton' becomes
                // 'Next', and DefaultText is copied unchanged. A new instance is created on every
                // call.
                return new ButtonDefinition { DefaultText = button.DefaultText, Name = button.Name.Replace("Button", string.Empty) };
            }
            return null;
        }

        public static ButtonDefinition FromButton(Button button)
        {
            if (button != null)
            {
                // Looks up the button's Name in All, so an unknown name yields null rather than a
                // new definition.
                return Find(button.Name);
            }
            return null;
        }

        public static implicit operator ButtonDefinition(string name)
        {
            return Find(name);
        }

        public static ButtonDefinition FromString(string name)
        {
            return Find(name);
        }

        public static implicit operator ButtonDefinition(Button button)
        {
            return FromButton(button);
        }

        public static implicit operator ButtonDefinition(InterviewButton button)
        {
            return FromInterviewButton(button);
        }

        public static implicit operator string(ButtonDefinition button)
        {
            if (button == null)
            {
                // A null definition converts to an empty string instead of throwing.
                return string.Empty;
            }
            return button.ToString();
        }

        private static ButtonDefinition Find(string name)
        {
            // Uses string == (ordinal and case-sensitive) and returns the first match, or null
            // when nothing matches.
            return All.FirstOrDefault(b => b.Name == name);
        }
    }
}
