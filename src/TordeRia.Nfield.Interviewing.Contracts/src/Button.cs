/*
 * A screen button with id, name, text, numeric code and a reference back to its screen.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Button
    {
        public string ButtonId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public int ButtonCode { get; set; }
        public Screen Screen { get; set; }
    }
}
