/*
 * Holds one answer's id and value, used by categories, opens and interview data.
 */
namespace TordeRia.Nfield.Interviewing.Contracts.Data
{
    public class Answer
    {
        public string AnswerId { get; set; }
        public string Value { get; set; }
    }
}
