/*
 * Holds one response code entry: an Id plus a code, name and description, with captions on the
 * three text properties.
 */
using System.ComponentModel;

namespace PaymentProcessing.Models.Processors
{
    public class ResponseCode
    {
        public int Id { get; set; }

        [DisplayName("Code")]
        public string Code { get; set; }

        [DisplayName("Name")]
        public string Name { get; set; }

        [DisplayName("Description")]
        public string Description { get; set; }

    }
}
