/*
 * Defines a quota as a tree in which attributes hold levels and levels hold further attributes,
 * each level carrying a target and its counts.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Nfield.Capi.Client.Core.ClientData
{
  [SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
  public class QuotaAttribute
  {
    /// <summary>
    /// Levels starts as an empty list, so a new attribute can be enumerated without a null check.
    /// </summary>
    public QuotaAttribute()
    {
        Levels = new List<QuotaLevel>();
    }
    public string Name { get; set; }
    public string OdinVariable { get; set; }
    public bool IsSelectionOptional { get; set; }
    public IEnumerable<QuotaLevel> Levels { get; set; }
  }

  public class QuotaLevel
  {
    private string _name;

    /// <summary>
    /// Attributes starts empty, so a leaf level has no child attributes rather than null.
    /// </summary>
    public QuotaLevel()
    {
        Attributes = new List<QuotaAttribute>();
    }

    public string Id { get; set; }
    /// <summary>
    /// Null or empty names are stored unchanged; any other value is trimmed, so "  Male " becomes
    /// "Male" and a name of only spaces becomes empty.
    /// </summary>
    public string Name
    {
      get { return _name; }
      set { _name = string.IsNullOrEmpty(value) ? value : value.Trim(); }
    }
    /// <summary>
    /// Target is nullable, so a level can exist without a target while its counts still default to
    /// zero.
    /// </summary>
    public int? Target { get; set; }
    public int SuccessfulCount { get; set; }
    public int UnsuccessfulCount { get; set; }
    public IEnumerable<QuotaAttribute> Attributes { get; set; }
  }
}
