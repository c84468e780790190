// Stand-in for Plugin.Maui.Calendar's enums (Plugin.Maui.Calendar.Enums) and its event collection
// (Plugin.Maui.Calendar.Models.EventCollection: the events of each day, keyed by date).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Plugin.Maui.Calendar.Enums
{
    /// <summary>How many letters of each weekday name the title row shows.</summary>
    public enum DaysTitleMaxLength
    {
        None = 0,
        OneChar = 1,
        TwoChars = 2,
        ThreeChars = 3,
    }

    /// <summary>How a day with events is marked.</summary>
    public enum EventIndicatorType
    {
        BottomDot,
        TopDot,
        Background,
    }
}

namespace Plugin.Maui.Calendar.Models
{
    public class EventCollection : Dictionary<DateTime, ICollection>
    {
    }
}

// The app imports these namespaces without using a type from them.
namespace Plugin.Maui.Calendar.Helpers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Plugin.Maui.Calendar.Converters
{
    internal static class NamespaceMarker
    {
    }
}
