/*
 * Postcode lookup reply: a status string and a list of results.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class PostcodeModel
    {
       public  List<Result> results { get; set; }
       public string status { get; set; }
        
    }
}
