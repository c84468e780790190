namespace Nfield.Capi.Client.Core.Commands.Cmdlets.ParaDataWriters
{
    internal interface IParaDataWriter
    {
        void WriteParaData( string surveyId, string interviewId );
    }
}
