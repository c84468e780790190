/*
 * One parameterless method that adds missing para data.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    using Newtonsoft.Json.Linq;

    public interface IAddMissingParaDataHelper
    {
        void AddMissingParaData();
    }
}
