/*
 * Plain data classes for the parts of invoice API responses: hash, status, cleared invoice text,
 * and lists of info, warning and error messages. They hold no logic. Every property is a public
 * get/set with no default, so any string or list left unset stays null. WarningModel and
 * ErrorModel have the same three fields and are reused by several result types here and in
 * ZATCA.Entity.API.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZATCA.API
{
    /// <summary>
    /// Result of a cleared invoice, with the returned invoice text next to its hash, status and
    /// message lists.
    /// </summary>
    public class CleardInvoiceResultModel
    {
        public string invoiceHash { get; set; }
        public string clearedInvoice { get; set; }
        public string status { get; set; }
        public List<WarningModel> warnings { get; set; }
        public List<ErrorModel> errors { get; set; }


    }

    public class ErrorModel
    {
        public string category { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }

    public class InfoModel
    {
        public string description { get; set; }
        public string message { get; set; }
    }

    public class InternalError
    {
        public string code { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Same shape as CleardInvoiceResultModel but without clearedInvoice. Its list members are
    /// named warning and erros, so callers must use those exact names.
    /// </summary>
    public class InvoiceResultModel
    {
        public string invoiceHash { get; set; }
        public string status { get; set; }
        public List<WarningModel> warning { get; set; }
        public List<ErrorModel> erros { get; set; }

    }

    /// <summary>
    /// Holds nested types only. Root is the top level, with a ValidationResults object and the
    /// reporting status as a string.
    /// </summary>
    public class InvoiceResultModel2
    {

        public  class InfoMessage
        {
            public string type { get; set; }
            public string code { get; set; }
            public string category { get; set; }
            public string message { get; set; }
            public string status { get; set; }
        }

        public class Root
        {
            public ValidationResults validationResults { get; set; }
            public string reportingStatus { get; set; }
        }

        /// <summary>
        /// Unlike the flat result classes, this type splits messages by kind and uses the richer
        /// InfoMessage, which has type and status fields.
        /// </summary>
        public class ValidationResults
        {
            public List<InfoMessage> infoMessages { get; set; }
            public List<WarningModel> warningMessages { get; set; }
            public List<ErrorModel> errorMessages { get; set; }
            public string status { get; set; }
        }

    }


    public class MessageModel
    {
        public string type { get; set; }
        public string code { get; set; }
        public string category { get; set; }
        public string message { get; set; }
        public string status { get; set; }
    }


    public class validationModel
    {
        public ValidationResult validationResults { get; set; }
    }

    /// <summary>
    /// Every message list here uses MessageModel. Reporting status, clearance status and the two QR
    /// status strings all sit in this one object, not in a separate root.
    /// </summary>
    public class ValidationResult
    {
        public List<MessageModel> infoMessages { get; set; }
        public List<MessageModel> warningMessages { get; set; }
        public List<MessageModel> errorMessages { get; set; }
        public string reportingStatus { get; set; }
        public string clearanceStatus { get; set; }

        public string qrSellertStatus { get; set; }
        public string qrBuyertStatus { get; set; }
    }

    public class WarningModel
    {
        public string category { get; set; }
        public string code { get; set; }
        public string message { get; set; }
    }
}
