/*
 * Import outcome: counts of rows read, inserted and skipped, plus a row number and reason for each
 * failed row.
 */
using System.Collections.Generic;

namespace IXVATO.API.Models
{
    public class ImpoerResponseModel
    {
        public int TotalRecords { get; set; }
        public int InsertedRecords { get; set; }
        public int SkipRecords { get; set; }
        /// <summary>
        /// Stays null until a caller assigns it, because no constructor creates the list.
        /// </summary>
        public List<ImportErrorMessage> ErrorList { get; set; }
    }

    public class ImportErrorMessage
    {
      public int RowNumber { get; set; }
        public string Reason { get; set; }
    }
}
