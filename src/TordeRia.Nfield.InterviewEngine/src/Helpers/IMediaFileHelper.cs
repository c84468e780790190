/*
 * Declares resolution of a file name into a file URL or an image URL for a survey.
 */
using System;

namespace TordeRia.Nfield.InterviewEngine.Helpers
{
    internal interface IMediaFileHelper
    {
        String ResolveFileUrl(ISurvey survey, string fileName);

        String ResolveImageUrl(ISurvey survey, string fileName);
    }
}
