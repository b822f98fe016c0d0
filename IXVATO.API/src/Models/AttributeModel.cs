/*
 * An attribute with its name and values held two ways: other as a single string and otherList as a
 * list that starts empty. Nothing here splits one into the other or keeps them in step.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace IXVATO.API.Models
{
    public class AttributeModel
    {
        public AttributeModel()
        {
            otherList = new List<string>();
        }

        [DefaultValue("67e96c112bbeb2fe76aba170")]
        public string id { get; set; }
        [DefaultValue("Color")]
        public string name { get; set; }
        [DefaultValue("Other,  Production,  Support")]
        public string other { get; set; }
        public List<string> otherList { get; set; }
    }
}
