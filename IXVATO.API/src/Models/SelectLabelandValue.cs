/*
 * Option entry for a selectable list: a display label, a value and a selected flag.
 */
namespace IXVATO.API.Models
{
    public class SelectLabelandValue
    {
        public bool Selected { get; set; } 
        public string label { get; set; } 
        public string value { get; set; } 
    }
}
