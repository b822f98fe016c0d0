/*
 * Carries a single domain name string back to the caller.
 */
namespace IXVATO.API.Models
{
    public class ConfigurationResponse
    {
        public string DomainName { get; set; }
    }
}
