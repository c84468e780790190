/*
 * A single parameterless call that adds missing ParaData.
 */
namespace Nfield.Capi.Client.Core.DataAccess
{
    public interface IAddMissingParaDataHelper
    {
        void AddMissingParaData();
    }
}
