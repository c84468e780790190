/*
 * Fills, saves and initializes respondent variables from a dictionary of string arrays, optionally
 * updating history.
 */
using System.Collections.Generic;

namespace TordeRia.Nfield.InterviewEngine.InterviewExecution
{
    internal interface IInterviewRespondentData
    {
        void FillData(IDictionary<string, string[]> data);
        void SaveData(IResumeData resumeData);
        void InitializeVariables(bool updateHistory);
        void InitializeVariables(IDictionary<string, string[]> respondentData, bool updateHistory);
    }
}
