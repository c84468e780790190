/*
 * Groups file operations behind one interface; OpenWrite hands back a concrete FileStream, while
 * OpenRead returns only the abstract Stream.
 */
namespace System.IO
{
	/// <summary>
	/// Interface for file operations
	/// </summary>
	public interface IFileHelper
	{
		void Delete(string path);
		bool Exists(string path);
		void Move(string sourceFileName, string destinationFileName);
		FileStream OpenWrite(string fileName);
		string RemoveIllegalFileNameCharacters(string fileName);
		Stream OpenRead(string path);
	}
}
