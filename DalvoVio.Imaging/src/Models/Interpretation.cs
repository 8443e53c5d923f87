/*
 * Holds one interpretation outcome: a numeric id with colour, name and classification strings.
 */
namespace DalvoVio.Imaging.Models
{
    public class Interpretation
    {
        public int InterpretationId { get; set; }
        public string Colour { get; set; }
        public string Name { get; set; }
        public string Classification { get; set; }
    }
}
