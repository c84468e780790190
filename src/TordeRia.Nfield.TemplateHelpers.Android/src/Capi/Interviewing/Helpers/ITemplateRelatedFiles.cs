/*
 * Declares two lookups that each take a file name and return a string, one for content files and
 * one for script files.
 */
namespace TordeRia.Nfield.Capi.Interviewing.Helpers
{
	public interface ITemplateRelatedFiles
	{
		string Content(string fileName);
		string Script(string fileName);
	}
}
