/*
 * Input for saving YouTube links against a company and target. YouTubeLinkList starts empty, so
 * links can be added directly.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class SaveYouTubeModel
    {
        public SaveYouTubeModel()
        {
            YouTubeLinkList=new List<string>();
        }
        public string UserCompanyID { get; set; }
        public string TargetID { get; set; }
        public string FileType { get; set; }

        public List<string> YouTubeLinkList { get; set; }
    }
}
