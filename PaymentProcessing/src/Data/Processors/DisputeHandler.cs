/*
 * Keeps a local SQL Server cache of payment disputes and their supporting documents in step with a
 * merchant's payment processor. The read methods query the cache tables by customer, by merchant
 * (optionally by status) or by transaction, and map each row through Refresh into a
 * DisputeCacheItem. GetDocuments reads document rows by dispute token. The write paths go the
 * other way: the processor is asked for disputes, details or documents, and each result is pushed
 * into the cache through the ACH_Dispute_Cache or ACH_Document_Cache stored procedures. Every
 * processor call goes through GetProcessor, which keeps one PaymentProcessor between calls;
 * Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using PaymentProcessing.Extensions;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;

namespace PaymentProcessing.Data.Processors
{
	/// <summary>
	/// Each SQL method opens and closes its own connection, so only the held processor needs
	/// disposing.
	/// </summary>
	public sealed class DisputeHandler : IDisposable
	{
		readonly string _connectionString;
		readonly string _QualelixUser;
		/// <summary>
		/// Created lazily by GetProcessor, replaced or retargeted when another merchant id is asked
		/// for, and released by Dispose.
		/// </summary>
		PaymentProcessor _PaymentProcessor;
		/// <summary>
		/// Set only by Dispose and checked only in GetProcessor, so the SQL-only read methods keep
		/// working after disposal.
		/// </summary>
		bool _disposed = false;

		public DisputeHandler(string connectionString, string qualelixUser = null)
		{
			_connectionString = connectionString;
			// The connection string is not checked here; a bad value only fails at the first
			// conn.Open.
			_QualelixUser = qualelixUser ?? "QualelixEFT";
		}

		/// <summary>
		/// Returns null for a null or blank customer number, but an empty list when the number
		/// matches nothing, so callers must handle both. The join condition leaves out disputes
		/// attached to ACH_Id 1.
		/// </summary>
		public IList<DisputeCacheItem> GetCustomerDisputes(string customerNumber)
		{
			if (!String.IsNullOrWhiteSpace(customerNumber))
			{
				var list = new List<DisputeCacheItem>();
				using (var conn = new SqlConnection(_connectionString))
				using (var cmd = new SqlCommand(
@"SELECT d.Dispute_Id, a.ACH_Id, cu.Customer_Number, d.Merchant_Id, d.Status_Code, a.ACH_Direct_Token,
a.Trace_Number, a.Authorization_Code, d.Dispute_Number, d.Dispute_Token, d.Due_Date, d.Last_Updated,
d.Dispute_Amount, Transaction_Amount = a.Amount, a.Card_Type, a.Last_Four_Digits, a.Name_On_Card
FROM dbo.AR_ACH_Dispute d
INNER JOIN dbo.AR_ACH a ON d.ACH_Id = a.ACH_Id AND d.ACH_Id <> 1
INNER JOIN dbo.AR_Customer cu ON a.Customer_Id = cu.Customer_Id
WHERE cu.Customer_Number = @customer_number 
ORDER BY d.Dispute_Id", conn))
				{
					cmd.CommandType = CommandType.Text;
					// A CommandTimeout of 0 means SqlCommand waits without limit, and every
					// command in this class does the same.
					cmd.CommandTimeout = 0;
					cmd.Parameters.AddWithValue("@customer_number", customerNumber);
					conn.Open();

					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							var item = new DisputeCacheItem();
							Refresh(reader, item);
							list.Add(item);
						}
					}
				}
				return list;
			}
			return null;
		}
		/// <summary>
		/// DisputeStatus.None selects the unfiltered query. Any other status adds a Status_Code
		/// filter bound to the enum's integer value. Both queries filter on the transaction's
		/// Merchant_Id (a.Merchant_Id), not the dispute's own column.
		/// </summary>
		public IList<DisputeCacheItem> GetDisputes(string merchantId, DisputeStatus status = DisputeStatus.None)
		{
			var safe = status == DisputeStatus.None ? 
@"SELECT d.Dispute_Id, a.ACH_Id, cu.Customer_Number, d.Merchant_Id, d.Status_Code, a.ACH_Direct_Token,
a.Trace_Number, a.Authorization_Code, d.Dispute_Number, d.Dispute_Token, d.Due_Date, d.Last_Updated,
d.Dispute_Amount, Transaction_Amount = a.Amount, a.Card_Type, a.Last_Four_Digits, a.Name_On_Card
FROM dbo.AR_ACH_Dispute d
INNER JOIN dbo.AR_ACH a ON d.ACH_Id = a.ACH_Id
 AND d.ACH_Id <> 1 
INNER JOIN dbo.AR_Customer cu ON a.Customer_Id = cu.Customer_Id
WHERE a.Merchant_Id = @Merchant_Id 
ORDER BY d.Dispute_Id" :
@"SELECT d.Dispute_Id, a.ACH_Id, cu.Customer_Number, d.Merchant_Id, d.Status_Code, a.ACH_Direct_Token,
a.Trace_Number, a.Authorization_Code, d.Dispute_Number, d.Dispute_Token, d.Due_Date, d.Last_Updated,
d.Dispute_Amount, Transaction_Amount = a.Amount, a.Card_Type, a.Last_Four_Digits, a.Name_On_Card
FROM dbo.AR_ACH_Dispute d
INNER JOIN dbo.AR_ACH a ON d.ACH_Id = a.ACH_Id
 AND d.ACH_Id <> 1 
INNER JOIN dbo.AR_Customer cu ON a.Customer_Id = cu.Customer_Id
WHERE a.Merchant_Id = @Merchant_Id AND d.Status_Code = @status_Code
ORDER BY d.Dispute_Id";

			var list = new List<DisputeCacheItem>();
			using (var conn = new SqlConnection(_connectionString))
			using (var cmd = new SqlCommand(safe, conn))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@Merchant_Id", merchantId);
				// The parameter must be added exactly when the chosen query text declares
				// @status_Code; a filtered query without it would fail with an undeclared-variable
				// SqlException.
				if (status != DisputeStatus.None)
					cmd.Parameters.AddWithValue("@status_Code", (int) status);
				conn.Open();

				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						var item = new DisputeCacheItem();
						Refresh(reader, item);
						list.Add(item);
					}
				}
			}
			return list;
		}
		/// <summary>
		/// Returns null when achId is zero or negative. Unlike the customer and merchant queries,
		/// this join does not leave out ACH_Id 1, so asking for 1 returns its disputes.
		/// </summary>
		public IList<DisputeCacheItem> GetTransactionDisputes(int achId)
		{
			if (achId > 0)
			{
				var list = new List<DisputeCacheItem>();
				using (var conn = new SqlConnection(_connectionString))
				using (var cmd = new SqlCommand(
@"SELECT d.Dispute_Id, a.ACH_Id, cu.Customer_Number, d.Merchant_Id, d.Status_Code, a.ACH_Direct_Token,
a.Trace_Number, a.Authorization_Code, d.Dispute_Number, d.Dispute_Token, d.Due_Date, d.Last_Updated,
d.Dispute_Amount, Transaction_Amount = a.Amount, a.Card_Type, a.Last_Four_Digits, a.Name_On_Card
FROM dbo.AR_ACH_Dispute d
INNER JOIN dbo.AR_ACH a ON d.ACH_Id = a.ACH_Id
INNER JOIN dbo.AR_Customer cu ON a.Customer_Id = cu.Customer_Id
WHERE a.ACH_Id = @ACH_Id 
ORDER BY d.Dispute_Id", conn))
				{
					cmd.CommandType = CommandType.Text;
					cmd.CommandTimeout = 0;
					cmd.Parameters.AddWithValue("@ACH_Id", achId);
					conn.Open();

					using (var reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							var item = new DisputeCacheItem();
							Refresh(reader, item);
							list.Add(item);
						}
					}
				}
				return list;
			}
			return null;
		}
		/// <summary>
		/// Always returns a new, empty list.
		/// </summary>
		public IList<DisputeCacheItem> GetTestDisputes()
		{
			var list = new List<DisputeCacheItem>();
			return list;
		}

		/// <summary>
		/// Copies the dispute columns shared by the three read queries onto the item. A NULL id or
		/// amount becomes 0, a NULL date becomes DateTime.MinValue, and a NULL status code casts to
		/// (DisputeStatus)0.
		/// </summary>
		void Refresh(IDataRecord record, DisputeCacheItem item)
		{
			item.Id = record.ReadInt("Dispute_Id") ?? 0;
			item.AchId = record.ReadInt("ACH_Id") ?? 0;
			item.MerchantId = record.ReadString("Merchant_Id");
			item.CustomerNumber = record.ReadString("Customer_Number");
			item.DisputeNumber = record.ReadString("Dispute_Number");
			item.DisputeToken = record.ReadString("Dispute_Token");
			item.TraceNumber = record.ReadString("Trace_Number");
			item.DueDate = record.ReadDate("Due_Date") ?? DateTime.MinValue;
			item.LastUpdated = record.ReadDate("Last_Updated") ?? DateTime.MinValue;
			item.Status = (DisputeStatus) (record.ReadInt("Status_Code") ?? 0);
			item.Amount = record.ReadDecimal("Dispute_Amount") ?? 0;
		}

		/// <summary>
		/// Fetches live detail from the processor by dispute token. Only when the processor's
		/// LastUpdated is strictly later does it copy status, due date and timestamp onto the
		/// caller's index object and write them back to the cache. For example, cached 10:00 and
		/// processor 10:05 means an update; equal times mean no write. The processor's result is
		/// returned either way, even if null.
		/// </summary>
		public IDisputeDtail GetDetails(IDispute index)
		{
			var processor = GetProcessor(index.MerchantId);
			var dispute = processor.GetDisputeDtail(index.DisputeToken);
			if (dispute != null && index.LastUpdated < dispute.LastUpdated)
			{
				index.LastUpdated = dispute.LastUpdated;
				index.Status = dispute.Status;
				index.DueDate = dispute.DueDate;

				UpdateCache(index);
			}
			return dispute;
		}

		/// <summary>
		/// Returns an empty list, never null, when the token has no rows. Same-day uploads are
		/// ordered by Document_Id.
		/// </summary>
		public IList<IDocument> GetDocuments(string disputeToken)
		{
			var list = new List<IDocument>();
			using (var conn = new SqlConnection(_connectionString))
			using (var cmd = new SqlCommand(
@"SELECT doc.Document_Id, doc.Document_Token, doc.Dispute_Id, doc.[Description], doc.[Filename], doc.User_Code, doc.Upload_Date
FROM dbo.AR_ACH_Document doc
--INNER JOIN dbo.AR_ACH_Dispute dsp ON dsp.Dispute_Id = doc.Dispute_Id
WHERE doc.Dispute_Token = @Dispute_Token 
ORDER BY doc.Upload_Date, doc.Document_Id", conn))
			{
				cmd.CommandType = CommandType.Text;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@Dispute_Token", disputeToken);
				conn.Open();

				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						var document = new Document()
							{
								DocumentId = reader.ReadString("Document_Token"),
								Description = reader.ReadString("Description"),
								File = reader.ReadString("Filename"),
								UserCode = reader.ReadString("User_Code"),
								UploadDate = reader.Get<DateTime>("Upload_Date")
							};
						list.Add(document);
					}
				}
			}
			return list;
		}
		public void DocumentAdd(IDispute dispute, string description, string filename)
		{
			// The document is built from the file name; the description is set before delegating
			// so it reaches both the upload and the cache row.
			var document = Document.MakeDocument(filename);
			document.Description = description;
			DocumentAdd(dispute, document);
		}
		/// <summary>
		/// Throws NotImplementedException before anything is sent when the merchant's processor
		/// does not support uploads.
		/// </summary>
		public void DocumentAdd(IDispute dispute, Document document)
		{
			var processor = GetProcessor(dispute.MerchantId);
			if (!processor.SupportsDisputeUpload)
				throw new NotImplementedException();

			// ReferenceId must be set before uploading, because both the processor call and the
			// cache write use it as the dispute token.
			document.ReferenceId = dispute.DisputeToken;
			processor.UploadDocument(document);
			// The cache row is written only after UploadDocument returns, so a throwing upload
			// caches nothing. UploadDate is overwritten with today's local date, without a time.
			document.UploadDate = DateTime.Today;

			UpdateCache(document, true);
		}
		public void UpdateCache(string merchantId)
		{
			// The default window runs from fourteen days back through today; for example, on the
			// 20th of a month it covers the 6th to the 20th.
			var start = DateTime.Today.AddDays(-14d);
			UpdateCache(merchantId, new DateRange(start, DateTime.Today));
		}
		public void UpdateCache(string merchantId, DateTime from, DateTime thru)
		{
			UpdateCache(merchantId, new DateRange(from, thru));
		}
		public void UpdateCache(string merchantId, DateRange range, FilterEvent filterType = FilterEvent.ReceivedDate)
		{
			var processor = GetProcessor(merchantId);
			// Processors without dispute review are skipped without an error.
			if (processor.SupportsDisputeReview)
			{
				var list = processor.GetDisputes(filterType, range);
				// Each dispute is written by its own stored-procedure call, so a failure partway
				// through leaves the earlier ones cached.
				foreach (var item in list)
				{
					UpdateCache(item);
				}
			}
		}
		public void UpdateDocumentCache(string merchantId, DateTime from, DateTime thru)
		{
			var processor = GetProcessor(merchantId);
			// Gated on upload support. Each document is cached with fromUpload left false.
			if (processor.SupportsDisputeUpload)
			{
				var list = processor.GetDocuments(new DateRange(from, thru));
				foreach (var item in list)
				{
					UpdateCache(item);
				}
			}
		}
		/// <summary>
		/// Sends one dispute to dbo.ACH_Dispute_Cache. The procedure decides whether the row is
		/// inserted or changed; this method only supplies the values.
		/// </summary>
		void UpdateCache(IDispute item)
		{
			using (var conn = new SqlConnection(_connectionString))
			using (var cmd = new SqlCommand("dbo.ACH_Dispute_Cache", conn))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@Merchant_Id", item.MerchantId);
				cmd.Parameters.AddWithValue("@Trace_Number", item.TraceNumber);
				cmd.Parameters.AddWithValue("@Status_Code", item.Status);
				cmd.Parameters.AddWithValue("@Dispute_Token", item.DisputeToken);
				cmd.Parameters.AddWithValue("@Dispute_Number", item.DisputeNumber);
				cmd.Parameters.AddWithValue("@Last_Updated", item.LastUpdated);
				cmd.Parameters.AddWithValue("@Due_Date", item.DueDate);
				cmd.Parameters.AddWithValue("@Dispute_Amount", item.Amount);
				conn.Open();

				cmd.ExecuteNonQuery();
			}
		}
		/// <summary>
		/// Sends one document to dbo.ACH_Document_Cache, keyed by its token and the dispute token
		/// held in ReferenceId.
		/// </summary>
		void UpdateCache(IDocument item, bool fromUpload = false)
		{
			using (var conn = new SqlConnection(_connectionString))
			using (var cmd = new SqlCommand("dbo.ACH_Document_Cache", conn))
			{
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandTimeout = 0;
				cmd.Parameters.AddWithValue("@Document_Token", item.DocumentId);
				cmd.Parameters.AddWithValue("@Dispute_Token", item.ReferenceId);
				cmd.Parameters.AddWithValue("@Upload_Date", item.UploadDate);
				cmd.Parameters.AddWithValue("@Description", item.Description ?? String.Empty);
				cmd.Parameters.AddWithValue("@Filename", item.File ?? String.Empty);
				// Description and Filename become empty strings when null; User_Code falls back to
				// the configured user, "QualelixEFT" unless overridden.
				cmd.Parameters.AddWithValue("@User_Code", item.UserCode ?? _QualelixUser);
				conn.Open();

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Keeps a single processor. On first use it loads the merchant and creates one. A call
		/// with the same merchant id reuses it without a database lookup. A different id triggers a
		/// merchant fetch; a different merchant name disposes the old processor and creates a new
		/// one, while the same name keeps the processor and only swaps its ProcessorInfo. Calls
		/// that alternate between merchants therefore fetch the merchant on every switch.
		/// </summary>
		PaymentProcessor GetProcessor(string merchantId)
		{
			// Every processor-backed method passes through here, so this is where use after
			// Dispose is refused.
			if (_disposed) throw new ObjectDisposedException("DisputeHandler");

			// Get information about the merchant that owns this dispute. We need to manage both the merchant id (ch) and merchant name (igx).
			if (_PaymentProcessor == null)
			{
				var merchantHandler = new MerchantHandler(_connectionString);
				var merchant = merchantHandler.Fetch(merchantId);

				_PaymentProcessor = MerchantHandler.CreateProcessor(merchant);
			}
			else
			if (_PaymentProcessor.ProcessorInfo.MerchantId != merchantId)
			{
				var merchantHandler = new MerchantHandler(_connectionString);
				var merchant = merchantHandler.Fetch(merchantId);

				if (merchant.MerchantName != _PaymentProcessor.ProcessorInfo.MerchantName)
				{
					_PaymentProcessor.Dispose();
					_PaymentProcessor = MerchantHandler.CreateProcessor(merchant);
				}
				else
					_PaymentProcessor.ProcessorInfo = merchant;
			}
			return _PaymentProcessor;
		}

#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Nulling the processor after disposing it makes a second Dispose call do nothing further.
		/// </summary>
		void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_PaymentProcessor != null)
				{
					_PaymentProcessor.Dispose();
					_PaymentProcessor = null;
				}
				_disposed = true;
			}
		}
#endregion

		/// <summary>
		/// Maps each named status to display text. DisputeStatus.None and any value outside the
		/// listed cases return "Unknown".
		/// </summary>
		public static string StatusText(DisputeStatus status)
		{
			switch (status)
			{
				case DisputeStatus.DocumentsNeeded:
					return "Documents Needed";
				case DisputeStatus.Reviewing:
					return "Reviewing";
				case DisputeStatus.Pending:
					return "Pending";
				case DisputeStatus.Won:
					return "Won";
				case DisputeStatus.Lost:
					return "Lost";
				case DisputeStatus.Recalled:
					return "Recalled";
				case DisputeStatus.Expired:
					return "Expired";
				case DisputeStatus.Deleted:
					return "Deleted";
				default:
					return "Unknown";
			}
		}
	}
}
