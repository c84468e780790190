// Stands in for Nancy's HTML string types: text that a view writes out without encoding.
namespace Nancy.ViewEngines.Razor
{
    public interface IHtmlString
    {
        string ToHtmlString();
    }

    public class NonEncodedHtmlString : IHtmlString
    {
        private readonly string _value;

        public NonEncodedHtmlString(string value)
        {
            _value = value;
        }

        public string ToHtmlString() => _value;

        public override string ToString() => _value;
    }
}
