/*
 * Maps a default display theme to a MongoDB document: three colours, three font sizes, a
 * background flag, a slider image and a logo shadow. Every field except the flags is a string.
 * ProductQrcodeTheme repeats the same display fields and names a theme like this through
 * DefaultThemeId.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using System;

namespace IXVATO.API.Entities
{
    /// <summary>
    /// Default QR code page theme: colours, font sizes, background and logo shadow.
    /// </summary>
    public class DefaultTheme
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string _id { get; set; }
        public string ThemeName { get; set; }
        public string Color1 { get; set; }
        public string Color2 { get; set; }
        public string Color3 { get; set; }
        public bool IsBackgroundUrl { get; set; }
        /// <summary>
        /// Font sizes are plain strings, so their unit and range are whatever the caller stored.
        /// </summary>
        public string TitleFontSize { get; set; }
        public string DescriptionFontSize { get; set; }
        public string DropDownDetailDisciptionFontSize { get; set; }
        public string Sliderimground { get; set; }
        public string logoshadow { get; set; }
        public bool IsDeleted { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime UpdatedDate { get; set; }
    }
}
