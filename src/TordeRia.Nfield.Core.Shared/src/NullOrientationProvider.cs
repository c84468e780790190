#region Using Directives

using TordeRia.DependencyInjection;

#endregion

namespace TordeRia.Nfield
{
  /// <summary>
  /// Provides support for orientation within fieldwork. The Null implementation does not do anything.
  /// </summary>
  [Binding(typeof(IOrientationProvider), Scope = BindingScopes.Scoped)]
  public class NullOrientationProvider : IOrientationProvider
  {
    /// <summary>
    /// Does nothing. The values given to it are never stored, so ApplyRequiredOrientation has
    /// nothing to apply either.
    /// </summary>
    public void SetRequiredOrientation(InterviewOrientation orientation,
                                       bool immediate)
    {
      // Marks the parameters as used even though this method ignores them.
      Unused.Parameters(orientation, immediate);
    }

    public void ApplyRequiredOrientation()
    {
    }
  }
}
