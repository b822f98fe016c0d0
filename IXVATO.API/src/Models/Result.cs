namespace IXVATO.API.Models
{
    /// <summary>
    /// One match of a postcode lookup.
    /// </summary>
    public class Result
    {
    }
}
