/*
 * Holds only a value and label pair of strings, with no ID.
 */
namespace IXVATO.API.Models
{
    public class DropdownWithLabelModel
    {
        public string value { get; set; }
        public string label { get; set; }
    }
}
