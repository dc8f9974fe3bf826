/*
 * Response classes for a clearance reply: the status, the cleared invoice text, nested info
 * messages, and warning and error lists that reuse ZATCA.API.WarningModel and ErrorModel.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZATCA.Entity.API
{
    public class ClearedInvoiceResultModel
    {
        public string clearanceStatus { get; set; }
        public string clearedInvoice { get; set; }
        public validationResults validationResults { get; set; }
        public List<ZATCA.API.WarningModel> warningMessages { get; set; }
        public List<ZATCA.API.ErrorModel> errorMessages { get; set; }

    }

    /// <summary>
    /// Holds info messages only. Warnings and errors sit on the parent object.
    /// </summary>
    public class validationResults
    {
        
        public List<infoMessages> infoMessages { get; set; }



    }

    public class infoMessages
    {
        public string type { get; set; }
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
        public string status { get; set; }
    }

}
