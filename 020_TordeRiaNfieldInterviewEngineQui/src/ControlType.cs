/*
 * Enumerates control actions; None is zero, the value an unset field of this type holds.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
	public enum ControlType
	{
		None = 0,
		Hide = 0x01,
		Show = 0x02,
		MarkMentioned = 0x03,
		MarkNotMentioned = 0x04
	}
}
