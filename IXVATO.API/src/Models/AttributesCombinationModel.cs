/*
 * Describes an article's variant setup. It holds the attributes in AttributeMappingList and the
 * AttrCombination entries built from them. Each combination names up to five attribute values and
 * has its own image, price, quantity, SKU and barcode. The stored ArticleProduct entity can travel
 * alongside the IDs.
 */
using Microsoft.AspNetCore.Http;
using IXVATO.API.Entities;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class AttributesCombinationModel
    {
        /// <summary>
        /// Both lists start empty, so a request that leaves them out still gives lists to loop
        /// over.
        /// </summary>
        public AttributesCombinationModel()
        {
            AttributeMappingList = new List<AttributeModel>();
            AttributeCombinationList = new List<AttrCombination>();
        }

        [DefaultValue("610b601fee4d8ccdfd5c2608")]
        public string UserCompanyID { get; set; }

        [DefaultValue("658bce0988bc12ab2791b499")]
        public string ArticleID { get; set; }

        [DefaultValue("658bc2ee88bc12ab2791b489")]
        public string ArticleTypeID { get; set; }
        public ArticleProduct? ArticleProductDetail { get; set; }
        public List<AttributeModel> AttributeMappingList { get; set; }
        public List<AttrCombination>? AttributeCombinationList { get; set; }
    }
    public class AttrCombination
    {
        [DefaultValue("")]
        public string? id { get; set; }

        /// <summary>
        /// There are five fixed value slots rather than a list, so one combination can reference at
        /// most five attribute values; unused slots hold null or empty strings.
        /// </summary>
        [DefaultValue("e11430bf7b27d856d81278e7")]
        public string? AttributeValue1 { get; set; }

        [DefaultValue("e11430bf7b27d856d81278e8")]
        public string? AttributeValue2 { get; set; }

        [DefaultValue("e11430bf7b27d856d81278e0")]
        public string? AttributeValue3 { get; set; }

        [DefaultValue("")]
        public string? AttributeValue4 { get; set; }

        [DefaultValue("")]
        public string? AttributeValue5 { get; set; }

        [DefaultValue("67e96c112bbeb2fe76aba169")]
        public string? AttributeImageId { get; set; }

        [DefaultValue("/images/corporates/61b08c37e4b54c6f5a5b9d58/bulk1.jpg")]
        public string? AttributeImagePath { get; set; }
        /// <summary>
        /// ProfileImage is an IFormFile, which ASP.NET Core binds from multipart form data.
        /// AttributeImageId and AttributeImagePath can instead point to an image that is already
        /// stored.
        /// </summary>
        public IFormFile? ProfileImage { get; set; }


        /// <summary>
        /// Price is a string while QTY is an int, so this class makes no numeric check on the
        /// price.
        /// </summary>
        [DefaultValue("")]
        public string? Price { get; set; }
        [DefaultValue("")]
        public int QTY { get; set; }
        [DefaultValue("")]
        public string? SKU { get; set; }
        [DefaultValue("")]
        public string? Barcode { get; set; }


    }
}
