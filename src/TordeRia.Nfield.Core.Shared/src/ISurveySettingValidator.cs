/*
 * Contract that checks one survey setting, given as a string, and reports whether it is valid.
 */
namespace TordeRia.Nfield
{
    public interface ISurveySettingValidator
    {
        bool IsValid(string value);
    }
}
