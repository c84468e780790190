/*
 * Pairs a name with a byte array and keeps an MD5 hash of those bytes.
 */
#region Using Directives

using System.Diagnostics.CodeAnalysis;
using TordeRia.Utilities;

#endregion

namespace TordeRia.Nfield
{
  public class NamedContent
  {
    private byte[] _content;

    public string Name { get; set; }

    [SuppressMessage("Microsoft.Performance",
                     "CA1819:PropertiesShouldNotReturnArrays")]
    public byte[] Content
    {
      get
      {
        return _content;
      }
      set
      {
        _content = value;
        // Hash is set only here, so it reflects the array's bytes at the moment of assignment;
        // Name has no effect on it.
        Hash = MD5Hasher.CalculateMD5Hash(_content);
      }
    }

    public string Hash { get; private set; }
  }
}
