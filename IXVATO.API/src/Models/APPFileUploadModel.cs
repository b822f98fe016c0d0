/*
 * Holds one upload request: a target named by TargetID and TargerType, plus the files for it in
 * three separate shapes (APPFileInfo entries, FileUploadDto records and plain path strings).
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class APPFileUploadModel
    {
        /// <summary>
        /// All three lists start empty rather than null, so callers can add to or loop over them
        /// without creating them first.
        /// </summary>
        public APPFileUploadModel()
        {
            FileList = new List<APPFileInfo>();
            FileUploadList = new List<FileUploadDto>();
            FilePathList = new List<string>();
        }

        [DefaultValue("653c608d0fad063ac9d20ece")]
        public string TargetID { get; set; }
        [DefaultValue("Product")]
        public string TargerType { get; set; }
        public List<APPFileInfo> FileList { get; set; }
        public List<FileUploadDto> FileUploadList { get; set; }
        public List<string> FilePathList { get; set; }
    }
    /// <summary>
    /// One file entry; data, path and size are set independently, and nothing here checks that they
    /// agree.
    /// </summary>
    public class APPFileInfo
    {
        public string data { get; set; }

        public string path { get; set; }
        public long size { get; set; }

        public string? sourceURL { get; set; }
    }
}
