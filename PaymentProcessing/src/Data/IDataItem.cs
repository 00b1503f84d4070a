/*
 * Gives a data item a settable integer Id, which IDataHandler requires.
 */
namespace PaymentProcessing.Data
{
    public interface IDataItem
    {
        int Id { get; set; }
    }
}
