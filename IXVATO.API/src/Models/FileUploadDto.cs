/*
 * Describes one stored file or link tied to another record through TargetID. It holds the names,
 * extension, path, byte size and display order of the file, with alternate text, plus optional
 * external and YouTube links.
 */
using System;

namespace IXVATO.API.Models
{
    /// <summary>
    /// Uploaded file or link attached to a record through TargetID.
    /// </summary>
    public class FileUploadDto
    {
        public string _id { get; set; }
        public string UserCompanyID { get; set; }
        public string TargetID { get; set; }
        public string FileType { get; set; }
        public string FileName { get; set; }
        public string OriginalFileName { get; set; }
        public string FileExtension { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// FileSize is a long, so sizes past the int range of about 2 GB still fit.
        /// </summary>
        public long FileSize { get; set; }
        /// <summary>
        /// DisplayOrder is a plain int; nothing here keeps it unique among files of one target.
        /// </summary>
        public int DisplayOrder { get; set; }
        public string Alt { get; set; }
        public string OtherText { get; set; }
        public string ExternalLink { get; set; }
        /// <summary>
        /// IsYouTubeLink and YouTubeLink are set separately; nothing here checks that they agree.
        /// </summary>
        public bool IsYouTubeLink { get; set; }
        public string YouTubeLink { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
