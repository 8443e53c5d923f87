/*
 * Stores one collected frame by number, with its image and homography both kept as strings.
 */
namespace DalvoVio.Imaging.Models
{
    public class CollectionData
    {
        public int ImageNumber { get; set; }
        public string Image { get; set; }
        public string Homography { get; set; }
    }
}
