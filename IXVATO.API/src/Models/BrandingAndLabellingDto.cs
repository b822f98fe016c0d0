/*
 * Branding and white-label settings for one user: a labelling name and logo, plus flags for
 * branding, white labelling and publishing.
 */
namespace IXVATO.API.Models
{
    public class BrandingAndLabellingDto
    {
        public string Userid { get; set; }
        public string LabellingName { get; set; }
        public bool IsYourBranding { get; set; }
        public bool IsWhiteLabelling { get; set; }
        public string BrandingLogo { get; set; }
        public bool IsPublishedBarding { get; set; }
        public bool IsPublishedTagLine { get; set; }

    }
}
