/*
 * One content segment of an article: a title and description under ArticleID and UserCompanyID,
 * display switches for the segment and for each media kind, audit fields, and lists of images,
 * videos, documents and external links.
 */
using System;
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class ArticleProductSegmentDto
    {
        /// <summary>
        /// All four media lists start empty. The three typed as ICollection are created as List
        /// instances, so items can be added at once.
        /// </summary>
        public ArticleProductSegmentDto()
        {
            ArticleSegmentImageList = new List<FileUploadDto>();
            ArticleVideoList = new List<FileUploadDto>();
            ArticleDocumentList = new List<FileUploadDto>();
            ArticleExternalLinkList = new List<ExternalLinkDto>();
        }
        public string? _id { get; set; }
        public string Title { get; set; }
        public string UserCompanyID { get; set; }
        public string? ArticleID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// No display switch is initialised, so each one starts false until a caller sets it.
        /// </summary>
        public bool IsArticleSegmentDisplay { get; set; }

        public bool IsArticleSegmentImageDisplay { get; set; }

        public bool IsArticleSegmentDescriptionDisplay { get; set; }
        public bool IsArticleSegmentVideoDisplay { get; set; }
        public bool IsArticleSegmentWebLinkDisplay { get; set; }
        public bool IsArticleSegmentDocumentDisplay { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
        public bool IsDeleted { get; set; }
        public ICollection<FileUploadDto> ArticleSegmentImageList { get; set; }
        public ICollection<FileUploadDto> ArticleVideoList { get; set; }
        public ICollection<FileUploadDto> ArticleDocumentList { get; set; }

        public List<ExternalLinkDto> ArticleExternalLinkList { get; set; }


    }
}
