/*
 * Lists the kinds of argument a quick-code block can carry, each with a fixed numeric tag that
 * argument classes claim through ArgumentDefinition.
 */
namespace TordeRia.Nfield.InterviewEngine.QuickCode
{
	public enum ArgumentType
	{
		Undefined = 0x00,
		Character = 0x01,
		Command = 0x02,
		QuestionNumber = 0x03,
		Integer = 0x05,
		Float = 0x06,
		Field = 0x07,
		Text = 0x08,
		QuestionCategory = 0x0E,
		FormItemDefinition = 0x13,
		ControlType  = 0x14,
		Expression = 0x15,
		Variable = 0x16,
		TextBlock = 0x18,
		QuestionFormItem = 0x64,
	}
}
