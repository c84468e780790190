/*
 * The kinds of quota an item can carry; None is the default value.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public enum QuotaType
    {
        None,
        WorkPackages,
        JointTargets
    }
}
