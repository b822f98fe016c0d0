/*
 * Maps one titled section of an article in MongoDB. It is linked to its article by ArticleID and
 * to its owner by UserCompanyID, and it holds per-part display flags and lists of uploaded
 * documents, videos, images and external links.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace IXVATO.API.Entities
{
    public class ArticleProductSegment
    {
        /// <summary>
        /// The four collections and the owner detail are created here, so a new segment has empty
        /// lists despite the nullable types. A stored document that holds null for a list can still
        /// load it as null.
        /// </summary>
        public ArticleProductSegment()
        {
            UserDetail = new UserCompany();
            ArticleDocument = new List<FileUpload>();
            ArticleVideo = new List<FileUpload>();
            ArticleSegmentImage = new List<FileUpload>();
            ArticleExternalLinkList = new List<ExternalLink>();
        }


        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string? _id { get; set; }
        public string Title { get; set; }
        public string? UserCompanyID { get; set; }
        public UserCompany? UserDetail { get; set; }
        public string? ArticleID { get; set; }
        public string Description { get; set; }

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

        public ICollection<FileUpload>? ArticleDocument { get; set; }
        public ICollection<FileUpload>? ArticleVideo { get; set; }
        public ICollection<FileUpload>? ArticleSegmentImage { get; set; }
        public List<ExternalLink>? ArticleExternalLinkList { get; set; }

    }
}
