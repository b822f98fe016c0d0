/*
 * Describes one currency option with value and label strings and a price kept as text. A separate
 * error string sits next to the price. There is also a monthly flag, and a selection flag that the
 * constructor presets to false.
 */
namespace IXVATO.API.Models
{
    public class CurrencyDto
    {
        public CurrencyDto() { Selected = false; }
        public string value { get; set; }
        public string label { get; set; }
        public string CurrencyID { get; set; }
        public string PriceValue { get; set; }
        public string PriceValueError { get; set; }        
        public string OtherName { get; set; }
        public bool IsMonthly { get; set; }
        public Boolean Selected { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
