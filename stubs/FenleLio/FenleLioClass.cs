// Stand-in for FenleLio.FenleLioClass, the legacy ACH Direct token web-service client, which can't be had.
// It tokenises a card on this machine: ExecuteWS keeps the holder, card type, expiry and last four digits (never
// the number) under the next payment-method id in FenleLioPayMethods.txt in the LogPath folder, and sets
// PayMethodId; ExecuteUpdateWS changes a kept id. A refused call leaves PayMethodId 0 and says why in Note.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FenleLio
{
    public class FenleLioClass
    {
        private const string StoreFileName = "FenleLioPayMethods.txt";
        private static readonly object _StoreLock = new object();

        public string LogPath { get; set; }
        public string SecureKey { get; set; }
        public int MerchantId { get; set; }
        public string APILoginId { get; set; }
        public int ClientId { get; set; }
        public string AcctHolderName { get; set; }
        public string CCardNumber { get; set; }
        public string CcCardType { get; set; }
        public string CcExpDate { get; set; } // yyyyMM
        public int PayMethodId { get; set; }
        public string Note { get; set; }

        // Adds the card and returns its new payment-method id in PayMethodId.
        public void ExecuteWS()
        {
            PayMethodId = 0;
            string number = (CCardNumber ?? "").Replace(" ", "").Replace("-", "");
            if (!_Check() || !_CheckCardNumber(number))
                return;

            lock (_StoreLock)
            {
                string[] lines = _ReadStore();
                int id = lines.Select(l => int.Parse(l.Split('\t')[0])).DefaultIfEmpty(0).Max() + 1;
                File.AppendAllLines(_StorePath, new[] { _Line(id, number.Substring(number.Length - 4)) });
                PayMethodId = id;
            }
            Note = "Payment method " + PayMethodId + " created.";
        }

        // Updates the holder name, card type and expiry of payment method PayMethodId.
        public void ExecuteUpdateWS()
        {
            int id = PayMethodId;
            PayMethodId = 0;
            if (!_Check())
                return;

            lock (_StoreLock)
            {
                string[] lines = _ReadStore();
                int index = Array.FindIndex(lines, l => l.Split('\t')[0] == id.ToString() && l.Split('\t')[1] == MerchantId.ToString());
                if (index < 0)
                {
                    Note = "Payment method " + id + " was not found for merchant " + MerchantId + ".";
                    return;
                }
                lines[index] = _Line(id, lines[index].Split('\t')[5]);
                File.WriteAllLines(_StorePath, lines);
                PayMethodId = id;
            }
            Note = "Payment method " + PayMethodId + " updated.";
        }

        private bool _Check()
        {
            DateTime expiry;
            if (MerchantId <= 0 || string.IsNullOrEmpty(APILoginId) || string.IsNullOrEmpty(SecureKey))
                Note = "Merchant authentication failed.";
            else if (string.IsNullOrWhiteSpace(AcctHolderName))
                Note = "The account holder name is required.";
            else if (!DateTime.TryParseExact(CcExpDate, "yyyyMM", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                Note = "The expiration date must be yyyyMM.";
            else if (expiry.AddMonths(1) <= DateTime.Today)
                Note = "The card has expired.";
            else
                return true;
            return false;
        }

        private bool _CheckCardNumber(string number)
        {
            if (number.Length < 13 || number.Length > 19 || !number.All(char.IsDigit))
            {
                Note = "The card number must be 13 to 19 digits.";
                return false;
            }

            // Luhn check digit
            int sum = 0;
            for (int i = 0; i < number.Length; i++)
            {
                int digit = number[number.Length - 1 - i] - '0';
                if (i % 2 == 1)
                    digit = digit * 2 > 9 ? digit * 2 - 9 : digit * 2;
                sum += digit;
            }
            if (sum % 10 != 0)
            {
                Note = "The card number is not valid.";
                return false;
            }
            return true;
        }

        private string _Line(int id, string lastFour)
        {
            return string.Join("\t", id, MerchantId, ClientId, AcctHolderName.Replace("\t", " "), CcCardType, lastFour, CcExpDate);
        }

        private string[] _ReadStore()
        {
            return File.Exists(_StorePath) ? File.ReadAllLines(_StorePath).Where(l => l.Length > 0).ToArray() : new string[0];
        }

        private string _StorePath
        {
            get
            {
                string folder = Path.GetTempPath();
                if (!string.IsNullOrEmpty(LogPath))
                    folder = Directory.Exists(LogPath) ? LogPath : Path.GetDirectoryName(Path.GetFullPath(LogPath));
                Directory.CreateDirectory(folder);
                return Path.Combine(folder, StoreFileName);
            }
        }
    }
}
