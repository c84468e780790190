/*
 * Holds one flag recording whether templates are loaded, which Initialize resets to false;
 * deriving from MarshalByRefObject lets other application domains reach this instance through a
 * proxy.
 */
using System;
using System.Security;
using TordeRia.DependencyInjection;

namespace Nfield.Capi.Client.Core
{
  [BindingAttribute(typeof(IInterviewServiceState), Behavior = BindingBehavior.WeakSingleton)]
  public class InterviewServiceState : MarshalByRefObject, IInterviewServiceState
  {
    [SecurityCritical]
    public void Initialize()
    {
      TemplatesLoaded = false;
    }

    private bool _templatesLoaded;

    public bool TemplatesLoaded
    {
      [SecurityCritical]
      get { return _templatesLoaded; }
      [SecurityCritical]
      set { _templatesLoaded = value; }
    }

    /// <summary>
    /// Returning null gives the remoting lease an infinite lifetime, so idle proxies are not
    /// disconnected.
    /// </summary>
    public override object InitializeLifetimeService()
    {
      return null;
    }
  }
}
