/*
 * Lists the two HTTP methods a generated form can be submitted with.
 */
namespace TordeRia.Nfield.Capi.Interviewing.Helpers
{
	public enum FormMethod
	{
		Post,
		Get,
	}
}
