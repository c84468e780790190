/*
 * Internal contract that writes para data for one survey id and interview id pair.
 */
namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    interface IParaDataWriter
    {
        void WriteParaData(string surveyId, string interviewId);
    }
}
