/*
 * Names the three kinds of customer edit: add, delete and update.
 */
namespace PaymentProcessing.Data.Customers
{
	internal enum EditType
	{
		Add = 65,
		Delete = 68,
		Update = 85,
	}
}
