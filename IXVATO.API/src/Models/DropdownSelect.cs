/*
 * Holds an ID together with a label and value pair of strings.
 */
namespace IXVATO.API.Models
{
    public class DropdownSelect
    {
        public string ID { get; set; }
        public string label { get; set; }
        public string value { get; set; }
    }
}
