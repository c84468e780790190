/*
 * An error message with an id and a format string, linked back to its screen.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class ErrorMessage
    {
        public string Id { get; set; }
        public string MessageFormat { get; set; }
        public Screen Screen { get; set; }
    }
}
