/*
 * Mutable parameters for opening a tabbed page: the child tab number and flags for logon and sync.
 */
namespace Nfield.Capi.Client.Core.Business.Models
{
    public class TabbedPageParameter
    {
        public int ChildrenTab { get; set; }
        public bool IsInitialLogon { get; set; }
        public bool AutoSync { get; set; }
    }
}
