/*
 * Generic contract to refresh, add, update and delete one item type.
 */
namespace PaymentProcessing.Data
{
    public interface IDataHandler<in T> where T : IDataItem
    {
        void Refresh(T item);

        int Add(T item);

        void Update(T item);

        void Delete(T item);
    }
}
