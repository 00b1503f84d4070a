/*
 * Code-behind for a page where a signed-in customer lists, adds and edits saved credit cards and
 * bank accounts. Telerik grids list the saved methods, and one server-side panel is shown at a
 * time for the list, add-card, add-bank, edit-card or edit-bank view. Adding a method goes through
 * Forte's hosted checkout: Page_Load signs button attributes and injects the checkout script, and
 * the browser then posts the returned token to the static ProcessCard or ProcessBank web methods,
 * which save it through PaymentClient. Editing stores the loaded card or bank in Session, and the
 * submit handlers read it back to update the auto-process settings.
 */
using ACHTrans;
using MelneRex;
using LansaLor.MSReports;
using PaymentProcessing;
using PaymentProcessing.Data.Payments;
using PaymentProcessing.Data.Processors;
using PaymentProcessing.Models.Payments;
using PaymentProcessing.Models.Processors;
using PaymentProcessing.Processors;
using LansaLor.QualelixEFT;
using LansaLor.SWSBill;
using LansaLor.SWSCore;
using StructureMap;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace LansaLor.payment_methods
{
	public partial class _default : AppPageBase
	{
		/// <summary>
		/// Both dependencies are resolved from the StructureMap container in the constructor, so
		/// every page instance gets its own pair.
		/// </summary>
		private IPayments _Payments;
		private IAppSettings _Settings;
		private bool _usingNewEFTAPI;
		/// <summary>
		/// Checkout script URLs. SetMerchOptions fills them, and it runs only on the first load
		/// with an add request, before either Forte setup method reads them.
		/// </summary>
		private string URL_TEST;
		private string URL_LIVE;
		/// <summary>
		/// Static, so it holds a single value for the whole app domain. Page_Load sets it from the
		/// merchant record just before the Forte setup methods use it to pick the test or live
		/// script and UTC endpoint.
		/// </summary>
		private static bool testURL;

		/// <summary>
		/// Set from settings in the constructor. The grids' DataBound handlers read these flags to
		/// show or hide the delete columns.
		/// </summary>
		public bool CreditCardDelete { get; private set; }
		public bool BankAccountDelete { get; private set; }

		#region Constructor

		public _default()
		{
			_Payments = ObjectFactory.GetInstance<IPayments>();
			_Settings = ObjectFactory.GetInstance<IAppSettings>();
			BankAccountDelete = _Settings.GetBool("BANK_ACCOUNT_DELETE", false);
			CreditCardDelete = _Settings.GetBool("CREDIT_CARD_DELETE", false);

			// When the new EFT API is in use, the PaymentProcessor setting must be FORTE or
			// INTEGRAPAY, compared after ToUpper so case does not matter. Any other value,
			// including a missing one, throws and the page cannot be built.
			_usingNewEFTAPI = QualelixEFTCommon.CheckCompanyUsingNewEFTAPI();
			if (_usingNewEFTAPI)
			{
				string processor = _Settings.GetString("PaymentProcessor", "").ToUpper();
				if (processor != "FORTE" && processor != "INTEGRAPAY")
				{
					throw new Exception(string.Format("Unknown value for setting {0} found in web.config!", "PaymentProcessor"));
				}
			}
		}

		#endregion

		#region Page Events

		protected void Page_Init(object sender, EventArgs e)
		{
			// The skin is applied in Init, before Load, and defaults to Web20 when unset.
			RadCreditCard.Skin = _Settings.GetString("Skin", "Web20");
			RadBankAccounts.Skin = _Settings.GetString("Skin", "Web20");
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			CustomerInfo customerInfo = new CustomerInfo();
			// Both visibility calls run on every request, postbacks included, so the edit panels
			// always follow the current settings.
			_ShowEditAutoHoldDayControls();
			_ShowEditAutoPayControls();
			if (!Page.IsPostBack)
			{
				// The lists are filled only on the first request. On postbacks, view state keeps
				// their items and selections, so filling them again would duplicate entries.
				lblEditCCMsg.Text = "";
				//Set Auto Day
				for (int i = 1; i < 29; i++)
				{
					// Auto days run from 1 to 28 (the loop stops before 29), so every chosen day
					// exists in every month.
					ddlAddBankAutoDay.Items.Add(new ListItem(i.ToString()));
					ddlAddCreditAutoDay.Items.Add(new ListItem(i.ToString()));
					ddlEditBankAutoDay.Items.Add(new ListItem(i.ToString()));
					ddlEditCreditAutoDay.Items.Add(new ListItem(i.ToString()));
				}
				//Set Default Day
				int defDay = _Settings.GetInt("AutoHoldDayDefault", 1);
				// A default outside 1 to 28 is ignored, and the add lists keep their first item,
				// day 1, selected.
				if (defDay > 0 && defDay <= 28)
				{
					ddlAddBankAutoDay.SelectedValue = defDay.ToString();
					ddlAddCreditAutoDay.SelectedValue = defDay.ToString();
				}
				for (int i = System.DateTime.Now.Year; i <= System.DateTime.Now.Year + 15; i++)
				{
					// Sixteen years, from the current year through fifteen years ahead. The text
					// is the four-digit year and the value drops its first two digits, so the item
					// shown as 2031 has the value 31.
					ddlEditCCExpireYear.Items.Add(new ListItem(i.ToString(), i.ToString().Remove(0, 2)));
				}
				for (int i = 1; i <= 12; i++)
				{
					if (i < 10)
						ddlEditCCExpireMonth.Items.Add(new ListItem(General.MonthName(i), "0" + i.ToString()));
					else
						ddlEditCCExpireMonth.Items.Add(new ListItem(General.MonthName(i), i.ToString()));
				}

				//Check querystring for instructions on creating a new ACH or Credit Card
				string add = Request.QueryString["add"];
				if (!string.IsNullOrEmpty(add))
				{
					// Only cc, in any case, opens the card form; every other non-empty value takes
					// the bank branch. For example, add=x sets up the bank iframe, but
					// _SetupAddBankControls opens the add-bank panel only for b.
					bool isCreditCard = add.ToLower() == "cc";
					if (isCreditCard)
						lbAddCC_Click(null, null);

					customerInfo = getCustomerInfo(AppUser.Customer_Number);
					customerInfo.CustomerName = AppUser.Full_Name;
					PaymentClient client = new PaymentClient(Database.GetConnStrMain(), AppUser.Account_Name);
					customerInfo.CustomerToken = client.GetCustomerToken(AppUser.Customer_Number);
					MerchantHandler merchHandler = new MerchantHandler(Database.GetConnStrMain());
					MerchantInfo merchantInfo = merchHandler.FetchMerchantInfoForCustomer(AppUser.Customer_Number);
					// SetMerchOptions must run before the iframe setup below, because that setup
					// reads URL_TEST and URL_LIVE from it.
					SetMerchOptions(merchantInfo.Options);
					testURL = merchantInfo.TestService;
					if (isCreditCard)
					{
						_SetupForteCCiFrame(customerInfo, merchantInfo);
					}
					else
					{
						_SetupForteBankIframe(customerInfo, merchantInfo);
						_SetupAddBankControls(add);
					}
					_ShowAddAutoHoldDayControls();
				}
			}
		}

		/// <summary>
		/// Turns btnForteCC into a signed Forte checkout button for tokenizing a card, then adds
		/// the checkout script and a script that refreshes the button's UTC time. Merchant
		/// credentials come from merchantInfo, and the customer token comes from customerInfo.
		/// </summary>
		private void _SetupForteCCiFrame(CustomerInfo customerInfo, MerchantInfo merchantInfo)
		{
			try
			{
				string locationId = merchantInfo.MerchantId;
				string login = merchantInfo.Login;
				string secureKey = merchantInfo.SecureKey;
				// Uses .NET ticks of the current UTC time. After the page loads, the injected
				// script replaces this attribute with the value returned by the UTC endpoint.
				string utcTime = System.DateTime.UtcNow.Ticks.ToString();
				string customerToken = customerInfo.CustomerToken;
				// HMAC-MD5, keyed by the merchant secure key, over the pipe-joined login, method,
				// version, UTC time and customer token, with empty slots kept as double pipes.
				// These values must match the attributes set below.
				string signature = PaymentProcessing.Forte.FortePayMethodCapture.CalculateHMACMD5(login + "|token|2.0||" + utcTime + "||" + customerToken + "|", secureKey);

				btnForteCC.Attributes["api_access_id"] = login;
				btnForteCC.Attributes["method"] = "token";
				btnForteCC.Attributes["version_number"] = "2.0";
				btnForteCC.Attributes["utc_time"] = utcTime;
				btnForteCC.Attributes["signature"] = signature;
				btnForteCC.Attributes["location_id"] = locationId;
				btnForteCC.Attributes["customer_token"] = customerToken;
				btnForteCC.Attributes["billing_name"] = customerInfo.Business_Name;
				btnForteCC.Attributes["billing_street_line1"] = customerInfo.Bill_Address1;
				btnForteCC.Attributes["billing_street_line2"] = customerInfo.Bill_Address2;
				// getCustomerInfo appends a space to city and state, and Trim removes it here.
				btnForteCC.Attributes["billing_locality"] = customerInfo.Bill_City.Trim();
				btnForteCC.Attributes["billing_region"] = customerInfo.Bill_State.Trim();
				btnForteCC.Attributes["billing_postal_code"] = customerInfo.Bill_ZipCode;
				btnForteCC.Attributes["billing_phone_number"] = string.Empty;
				btnForteCC.Attributes["billing_country"] = customerInfo.Bill_Country;
				ICreditCard creditCard = ObjectFactory.GetInstance<ICreditCard>();
				ArrayList CardTypes = _Payments.GetCardTypes();
				ArrayList CardsAllowed = new ArrayList();
				for (int i = 0; i < CardTypes.Count; i++)
				{
					// Each card-type row is a string array whose first element is the type code.
					// After normalizing, AMER becomes AMEX, so VISA and AMER end up as visa,amex
					// in allowed_methods.
					string normalized = creditCard.NormalizeCardtype(((string[])CardTypes[i])[0]);
					if (normalized.Equals("AMER", StringComparison.OrdinalIgnoreCase))
						normalized = "AMEX";
					CardsAllowed.Add(normalized);
				}
				btnForteCC.Attributes["allowed_methods"] = string.Join(",", CardsAllowed.ToArray()).ToLower();

				#region Register FORTE Javascript 
				HtmlGenericControl js = new HtmlGenericControl("script");
				js.Attributes.Add("type", "text/javascript");
				js.Attributes.Add("src", (testURL ? URL_TEST : URL_LIVE));
				Page.Controls.Add(js);

				// Selects every button carrying an api_access_id attribute, fetches the UTC value
				// through JSONP (callback=?), and writes it into that button's utc_time attribute.
				string script = "var button = $('button[api_access_id]');$.getJSON(";
				if (testURL)
				{
					script += ("'" + _Settings.GetString("ForteUtcUrlTest", "https://sandbox.forte.net/checkout/getUTC") + "?callback=?')");
				}
				else
				{
					script += ("'" + _Settings.GetString("ForteUtcUrlLive", "https://checkout.forte.net/getUTC") + "?callback=?')");
				}
				script += ".done(function(utc) {button.attr('utc_time', utc);});";
				HtmlGenericControl js0 = new HtmlGenericControl("script");
				js0.Attributes.Add("type", "text/javascript");
				js0.InnerText = script;
				Page.Controls.Add(js0);
				#endregion
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Same as the card setup, but on btnForteBank and limited to the echeck method, with no
		/// card-type lookup.
		/// </summary>
		private void _SetupForteBankIframe(CustomerInfo customerInfo, MerchantInfo merchantInfo)
		{
			try
			{
				string locationId = merchantInfo.MerchantId;
				string login = merchantInfo.Login;
				string secureKey = merchantInfo.SecureKey;
				string utcTime = System.DateTime.UtcNow.Ticks.ToString();
				string customerToken = customerInfo.CustomerToken;
				string signature = PaymentProcessing.Forte.FortePayMethodCapture.CalculateHMACMD5(login + "|token|2.0||" + utcTime + "||" + customerToken + "|", secureKey);

				btnForteBank.Attributes["api_access_id"] = login;
				btnForteBank.Attributes["method"] = "token";
				btnForteBank.Attributes["version_number"] = "2.0";
				btnForteBank.Attributes["utc_time"] = utcTime;
				btnForteBank.Attributes["signature"] = signature;
				btnForteBank.Attributes["location_id"] = locationId;
				btnForteBank.Attributes["customer_token"] = customerToken;
				btnForteBank.Attributes["billing_name"] = customerInfo.Business_Name;
				btnForteBank.Attributes["billing_street_line1"] = customerInfo.Bill_Address1;
				btnForteBank.Attributes["billing_street_line2"] = customerInfo.Bill_Address2;
				btnForteBank.Attributes["billing_locality"] = customerInfo.Bill_City.Trim();
				btnForteBank.Attributes["billing_region"] = customerInfo.Bill_State.Trim();
				btnForteBank.Attributes["billing_postal_code"] = customerInfo.Bill_ZipCode;
				btnForteBank.Attributes["billing_phone_number"] = string.Empty;
				btnForteBank.Attributes["allowed_methods"] = "echeck";
				btnForteBank.Attributes["billing_country"] = customerInfo.Bill_Country;

				#region Register FORTE Javascript 
				HtmlGenericControl js = new HtmlGenericControl("script");
				js.Attributes.Add("type", "text/javascript");
				js.Attributes.Add("src", (testURL ? URL_TEST : URL_LIVE));
				Page.Controls.Add(js);

				string script = "var button = $('button[api_access_id]');$.getJSON(";
				if (testURL)
				{
					script += ("'" + _Settings.GetString("ForteUtcUrlTest", "https://sandbox.forte.net/checkout/getUTC") + "?callback=?')");
				}
				else
				{
					script += ("'" + _Settings.GetString("ForteUtcUrlLive", "https://checkout.forte.net/getUTC") + "?callback=?')");
				}
				script += ".done(function(utc) {button.attr('utc_time', utc);});";
				HtmlGenericControl js0 = new HtmlGenericControl("script");
				js0.Attributes.Add("type", "text/javascript");
				js0.InnerText = script;
				Page.Controls.Add(js0);
				#endregion
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void _ShowEditAutoPayControls()
		{
			EditCCAutoPay.Visible = EditBankAutoPay.Visible = _Settings.GetBool("ShowEditAutoPay", true);
		}

		/// <summary>
		/// Opens the add-bank panel only when the value is b, in any case.
		/// </summary>
		private void _SetupAddBankControls(string add)
		{
			if (add.ToLower() == "b")
				lbAddBank_Click(null, null);
		}

		/// <summary>
		/// Returns the setting as well as applying it, so the checkbox handlers can reuse it as the
		/// panel's visibility.
		/// </summary>
		private bool _ShowAddAutoHoldDayControls()
		{
			bool show = _Settings.GetBool("ShowAddAutoHoldDayControls", true);

			AddCCAutoHoldDayPanel.Visible = AddBankAutoHoldDayPanel.Visible = show;
			return show;
		}

		private bool _ShowEditAutoHoldDayControls()
		{
			bool show = _Settings.GetBool("ShowEditAutoHoldDayControls", true);

			EditCCAutoHoldDayPanel.Visible = EditBankAutoHoldDayPanel.Visible = show;
			return show;
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Telerik raises this whenever the grid needs data. With no signed-in user, DataSource
		/// stays unset.
		/// </summary>
		protected void RadCreditCard_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			if (AppUser != null)
				RadCreditCard.DataSource = _Payments.FetchAccounts("CustomerCreditCards"
					, AppUser.Customer_Number
					, string.Empty
					, string.Empty
					, true);
		}

		protected void RadBankAccount_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			if (AppUser != null)
				RadBankAccounts.DataSource = _Payments.FetchAccounts("CustomerBanks"
					, AppUser.Customer_Number
					, string.Empty
					, string.Empty
					, false);
		}
		#endregion

		/// <summary>
		/// Handles only the EditCC command. CommandArgument must hold the card's integer id, or
		/// int.Parse throws.
		/// </summary>
		protected void RadCreditCard_ItemCommand(object sender, GridCommandEventArgs e)
		{
			if (e.CommandName != "EditCC")
				return;
			ICreditCard cc = ObjectFactory.GetInstance<ICreditCard>();
			cc.Load(int.Parse(e.CommandArgument.ToString()));
			// The loaded card is kept in Session so that btnEditCCSubmit_Click on a later postback
			// knows which record to update. That handler fails if this one has not run first in
			// the session.
			Session["CreditCard"] = cc;
			lblCardType.Text = cc.CardTypeCode;
			lblCardLastFour.Text = cc.LastFour;
			txtEditCCNameOnCard.Text = cc.AccountName;
			_Select(ddlEditCCExpireMonth, cc.ExpirationMonth);
			// The stored year is clamped into the year list so that a selection always exists.
			_Select(ddlEditCCExpireYear, _GetSafeExpirationYear(cc.ExpirationYear, ddlEditCCExpireYear.Items));
			txtEditCCBillingAddress.Text = cc.BillingAddress;
			txtEditCCPostalCode.Text = cc.BillingPostalCode;
			ckEditCCBillPay.Checked = cc.UseForAutoPay;
			_Select(ddlEditCreditAutoDay, cc.AutoDay.ToString());
			ShowPanel("EditCC");
		}

		protected void RadBankAccounts_ItemCommand(object sender, GridCommandEventArgs e)
		{
			if (e.CommandName != "EditBank")
				return;
			CustomerBank bank = (CustomerBank)ObjectFactory.GetInstance<ICustomerBank>();
			bank.Load(int.Parse(e.CommandArgument.ToString()));
			Session["BankAccount"] = bank;
			lblRoutingNumber.Text = bank.Routing_Number;
			lblAccountNumber.Text = "XXXX" + bank.Last_Four;
			lblBankNameEdit.Text = bank.Bank_Name;
			txtNameonAccountEdit.Text = bank.Bank_Account_Name;
			// Only C counts as checking; any other value, including null, selects savings.
			rbCheckingEdit.Checked = bank.Checking_or_Savings == "C";
			rbSavingsEdit.Checked = !rbCheckingEdit.Checked;
			ckEFTBankEdit.Checked = bank.Auto_Process;
			_Select(ddlEditBankAutoDay, bank.AutoDay.ToString());
			ShowPanel("EditBank");
		}

		private static void _Select(DropDownList list, string value)
		{
			// When no item has the value, FindByValue returns null and IndexOf gives -1, which
			// clears the selection and does not throw.
			list.SelectedIndex = list.Items.IndexOf(list.Items.FindByValue(value));
		}

		protected void _HandleBanksDataBound(object sender, EventArgs e)
		{
			GridColumn item = RadBankAccounts.Columns.FindByUniqueName("BankDelete");
			item.Visible = BankAccountDelete;
		}

		protected void _HandleCCDataBound(object sender, EventArgs e)
		{
			GridColumn item = RadCreditCard.Columns.FindByUniqueName("CCDelete");
			item.Visible = CreditCardDelete;
		}

		#region Private Methods

		/// <summary>
		/// Clamps a two-digit year value into the range of the list. For a list running from 30 to
		/// 45: 28 returns 30, 50 returns 45, 45 returns 45 through the &gt;= check, and 33 comes
		/// back unchanged. An empty list returns an empty string, and a year or item value that is
		/// not numeric makes int.Parse throw.
		/// </summary>
		private string _GetSafeExpirationYear(string expirationYear, ListItemCollection items)
		{
			if (items.Count == 0)
				return string.Empty;
			int year = int.Parse(expirationYear);
			int firstItemVal = int.Parse(items[0].Value);
			if (year < firstItemVal)
			{
				return firstItemVal.ToString();
			}
			int lastItemVal = int.Parse(items[items.Count - 1].Value);
			if (year >= lastItemVal)
			{
				return lastItemVal.ToString();
			}
			return expirationYear;
		}
		#endregion

		protected void lbAddCC_Click(object sender, EventArgs e)
		{
			ShowPanel("AddCC");
		}
		protected void lbAddBank_Click(object sender, EventArgs e)
		{
			ShowPanel("AddBank");
		}

		protected void btnCancel_Click(object sender, EventArgs e)
		{
			ClearTextBoxes();
			Rebind();
			ShowPanel("PayForm");
		}

		/// <summary>
		/// A two-step confirmation. The first call that finds a match puts the verify message on
		/// the label and returns true. A later call while that message is still shown returns
		/// false, so the duplicate can go through on the second submit.
		/// </summary>
		private bool _DuplicateCreditCardExists(ICreditCard cc, string cardType, string cardNumber, string accountName, Label messageLabel)
		{
			/* Return true if there's a duplicate card that requires confirmation, false otherwise. */
			if (messageLabel.Text == Resource1.Message_VerifyDuplicateCreditCard)
			{
				return false;
			}
			if (cc.TestCardExists(cardType, cardNumber, accountName))
			{
				messageLabel.Text = Resource1.Message_VerifyDuplicateCreditCard;
				return true;
			}
			return false;
		}

		protected void btnEditCCSubmit_Click(object sender, EventArgs e)
		{
            // Set by RadCreditCard_ItemCommand.
            ICreditCard cc = (ICreditCard)Session["CreditCard"];
			CreditCardHandler creditCardHandler = new CreditCardHandler(Database.GetConnStrMain(), AppUser.Account_Name);
			// Fetches the stored record again by id and changes only the auto-process fields, so
			// the update does not overwrite other columns with values from the form.
			CreditCardInfo creditCardInfo = creditCardHandler.Fetch(cc.Customer_CC_Id);
			// When the checkbox is disabled, the stored auto-process flag is kept.
			if (ckEditCCBillPay.Enabled)
				creditCardInfo.UseForAutoProcess = ckEditCCBillPay.Checked;
			creditCardInfo.AutoProcessDay = Convert.ToInt32(ddlEditCreditAutoDay.SelectedValue);
			creditCardHandler.Update(creditCardInfo);
			ShowPanel("PayForm");
			ClearTextBoxes();
			RadCreditCard.Rebind();
		}

		protected void btnSubmitBankEdit_Click(object sender, EventArgs e)
		{
			// Set by RadBankAccounts_ItemCommand. Unlike the card edit, the auto-process flag is
			// always taken from the checkbox.
			CustomerBank customerBank = (CustomerBank)Session["BankAccount"];
			BankHandler handler = new BankHandler(Database.GetConnStrMain(), AppUser.Account_Name);
			BankPaymentInfo paymentInfo = handler.Fetch(customerBank.Customer_Bank_Id);
			paymentInfo.AutoProcessDay = Convert.ToInt32(ddlEditBankAutoDay.SelectedValue);
			paymentInfo.UseForAutoProcess = ckEFTBankEdit.Checked;
			handler.Update(paymentInfo);
			ShowPanel("PayForm");
			ClearTextBoxes();
			RadBankAccounts.Rebind();
		}

		/// <summary>
		/// Shows one of the panels of content on this page. These panels are: 1) a page of links
		/// to submit banking or cc info, 2)a page to enter cc info,
		/// 3)a page to enter banking info.
		/// </summary>
		/// <param name="panel"></param>
		private void ShowPanel(string panel)
		{
			// must manually deactivate all controls not just hide panel.
			foreach (Control control in ((ContentPlaceHolder)Master.FindControl("cphContent")).Controls)
			{
				// Compares exact type names, so subclasses are not matched. Only Panels that are
				// grandchildren of an UpdatePanel under cphContent are hidden.
				if (control.GetType().ToString().Equals("System.Web.UI.UpdatePanel"))
				{
					foreach (Control control2 in control.Controls)
					{
						foreach (Control control3 in control2.Controls)
						{
							if (control3.GetType().ToString().Equals("System.Web.UI.WebControls.Panel"))
							{
								control3.Visible = false;
							}
						}
					}
				}
			}
			// A name that matches none of the branches leaves every panel hidden.
			if (panel == "AddCC")
			{
				pnlAddCC.Visible = true;
				// The pending-amount check runs each time the add-card panel opens.
				_TestPendingTransactions();
			}
			else if (panel == "AddBank")
			{
				pnlAddBank.Visible = true;
			}
			else if (panel == "PayForm")
			{
				pnlPayForms.Visible = true;
			}
			else if (panel == "EditCC")
			{
				pnlEditCC.Visible = true;
			}
			else if (panel == "EditBank")
			{
				EditRoutingNumberLabel.Text = _Settings.GetString("RoutingNumberLabel", "Routing Number");
				pnlEditBank.Visible = true;
			}
		}

		private void _TestPendingTransactions()
		{
			ICreditCard creditCard = ObjectFactory.GetInstance<ICreditCard>();
			// With nothing pending, the option is hidden and also unchecked, so a stale check
			// cannot ask for a reassignment.
			Decimal amt = creditCard.GetAmountOfPendingEfts(AppUser.Customer_ID);
			if (amt == 0)
			{
				PendingInvoicedTransactions.Visible = false;
				PendingCheckbox.Checked = false;
			}
			else
			{
				PendingInvoicedTransactions.Visible = true;
				// The checkbox's markup text is a format string, and the formatted amount fills
				// its {0} placeholder.
				PendingCheckbox.Text = string.Format(PendingCheckbox.Text, amt.AsMoney());
			}
		}

		/// <summary>
		/// Clears out all text boxes. The structure is pretty complicated currently. Do not make any
		/// assumptions about the nesting.
		/// </summary>
		private void ClearTextBoxes()
		{
			string[] panels = new string[] { "pnlAddBank", "pnlEditCC", "pnlAddCC", "pnlEditBank" };
			foreach (string s in panels)
			{
				// Only TextBoxes that are direct children of each named panel inside upPnl are
				// cleared. Nested boxes and other input controls keep their values.
				Panel p = upPnl.FindControl(s) as Panel;
				foreach (Control c in p.Controls)
				{
					TextBox t = c as TextBox;
					if (t != null)
					{
						t.Text = string.Empty;
					}
				}
			}
		}

		private void Rebind()
		{
			RadBankAccounts.Rebind();
			RadCreditCard.Rebind();
		}

		/// <summary>
		/// On the first load, the add-bank auto-process box starts checked.
		/// </summary>
		protected void pnlAddBank_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				ckEFTBank.Checked = true;
			}
		}

		protected void ckEFTBank_CheckedChanged(object sender, EventArgs e)
		{
			// The hold-day panel is shown only when auto-process is checked and the setting allows
			// it.
			if (ckEFTBank.Checked)
				AddBankAutoHoldDayPanel.Visible = _ShowAddAutoHoldDayControls();
			else
				AddBankAutoHoldDayPanel.Visible = false;
		}

		protected void pnlEditBank_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				ckEFTBankEdit.Checked = true;
			}
		}

		protected void ckEFTBankEdit_CheckedChanged(object sender, EventArgs e)
		{
			if (ckEFTBankEdit.Checked)
				EditBankAutoHoldDayPanel.Visible = _ShowEditAutoHoldDayControls();
			else
				EditBankAutoHoldDayPanel.Visible = false;
		}

		protected void ckEFTCredit_CheckedChanged(object sender, EventArgs e)
		{
			if (ckEFTCredit.Checked)
				AddCCAutoHoldDayPanel.Visible = _ShowAddAutoHoldDayControls();
			else
				AddCCAutoHoldDayPanel.Visible = false;
		}

		protected void pnlEditCC_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
			{
				ckEditCCBillPay.Checked = true;
			}
		}

		protected void ckEditCCBillPay_CheckedChanged(object sender, EventArgs e)
		{
			if (ckEditCCBillPay.Checked)
				EditCCAutoHoldDayPanel.Visible = _ShowEditAutoHoldDayControls();
			else
				EditCCAutoHoldDayPanel.Visible = false;
		}

		/// <summary>
		/// Reads the first billing row for the customer number. If no row comes back, every field
		/// of the returned object is null.
		/// </summary>
		private static CustomerInfo getCustomerInfo(string ID)
		{
			CustomerInfo info = new CustomerInfo();
			using (SqlConnection conn = Database.GetConnMain())
			{
				using (SqlCommand cmd = new SqlCommand(CSQLBuilder.CustomerBillSQL(ID), conn))
				{
					cmd.Connection.Open();
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							info.CustomerId = reader["Customer_Id"].ToString();
							info.CustomerNumber = reader["Customer_Number"].ToString();
							info.CustomerBillId = reader["Customer_Bill_Id"].ToString();
							info.Business_Name = reader["Bill_Name"].ToString();
							info.Bill_Address1 = reader["Bill_Address1"].ToString();
							info.Bill_Address2 = reader["Bill_Address2"].ToString();
							// A space is appended to city and state, and the Forte setup trims it
							// again.
							info.Bill_City = reader["Bill_City"].ToString() + " ";
							info.Bill_State = reader["Bill_State_Short"].ToString() + " ";
							info.Bill_ZipCode = reader["Bill_ZipCode"].ToString();
							info.Bill_ZIP4 = reader["Bill_ZIP4"].ToString();
							info.Bill_Phone1 = reader["Bill_Phone1"].ToString();
							info.Bill_Phone2 = reader["Bill_Phone2"].ToString();
							/* This value is "Country_Id" in the DB. It's "Bill_CountryId" in the customer table. */
							int? countryId = reader["Bill_CountryId"] as int?;
							// The as int? cast gives null when the column is DBNull or not an int,
							// which leaves Bill_Country null. A null country code from the lookup
							// also gives null.
							info.Bill_Country = (countryId == null ? null : CustomerBillingHandler.GetCountryCode(countryId.Value)?.ToUpper());
						}
					}
				}
			}
			return info;
		}

		/// <summary>
		/// The page sends the signed-in user's customer and login; a call for any other is refused.
		/// </summary>
		private static void _TestUserIsCustomer(string customerNumber, string accountName)
		{
			// The comparisons use != on strings, which is an exact, case-sensitive match.
			Authentication.AppPrincipal user = ObjectFactory.GetInstance<Authentication.IPrincipalSource>().CurrentAppUser;
			if (user == null || user.Customer_Number != customerNumber || user.Account_Name != accountName)
				throw new LansaLorException("The signed-in user may not add a payment method for this customer.");
		}

		/// <summary>
		/// Called from the browser after Forte checkout. cardInfo is comma-separated: 0 token, 1
		/// card type, 2 last four, 3 month, 4 four-digit year, 5 reassign-pending flag, 6
		/// auto-process flag, 7 auto day. Fewer than eight parts throws IndexOutOfRangeException.
		/// </summary>
		[WebMethod]
		public static void ProcessCard(string cardInfo, string customerNumber, string accountName)
		{
			// Runs before any parsing or database work, so another customer's number is refused
			// first.
			_TestUserIsCustomer(customerNumber, accountName);
			CreditCardInfo cardInfoObject = new CreditCardInfo();
			CustomerInfo customerInfo = new CustomerInfo();
			string[] cardInfoSplit = cardInfo.Split(new Char[] { ',' });
			cardInfoObject.CustomerNumber = customerNumber;
			// Adds the mth_ prefix only when it is missing: abc123 becomes mth_abc123, and mth_abc
			// stays as it is. A token shorter than four characters makes Substring throw.
			cardInfoObject.Token = ((cardInfoSplit[0].Substring(0, 4) != "mth_") ? "mth_" + cardInfoSplit[0] : cardInfoSplit[0]);
			cardInfoObject.CardType = cardInfoSplit[1];
			cardInfoObject.LastFourDigits = cardInfoSplit[2];
			cardInfoObject.ExpirationMonth = cardInfoSplit[3];
			// Keeps the last two digits, so the year matches the two-digit values used by the edit
			// form.
			cardInfoObject.ExpirationYear = cardInfoSplit[4].Substring(2);
			cardInfoObject.UseForAutoProcess = cardInfoSplit[6] == "Y";
			cardInfoObject.AutoProcessDay = int.Parse(cardInfoSplit[7]);

			customerInfo = getCustomerInfo(customerNumber);
			MerchantHandler merchHandler = new MerchantHandler(Database.GetConnStrMain());
			MerchantInfo merchantInfo = merchHandler.FetchMerchantInfoForCustomer(customerNumber);
			PaymentProcessor processor = MerchantHandler.CreateProcessor(merchantInfo, Database.GetConnStrMain());
			cardInfoObject.CustomerBillId = int.Parse(customerInfo.CustomerBillId);
			cardInfoObject.MerchantId = merchantInfo.MerchantId;
			cardInfoObject.Address = customerInfo.Bill_Address1;
			cardInfoObject.PostalCode = customerInfo.Bill_ZipCode;
			/* Correct the 0 value for no limit. */
			cardInfoObject.MaxNonRecurAmount = 0;
			// The processor is asked for the stored method by token, and its account name replaces
			// anything from the browser.
			IPaymentInfo paymentInfo = processor.GetPaymentInfo(cardInfoObject.Token);
			cardInfoObject.AccountName = paymentInfo.AccountName;
			PaymentClient client = new PaymentClient(Database.GetConnStrMain(), accountName);
			client.AddCreditCard(cardInfoObject);
			// This runs only after AddCreditCard, and it passes cardInfoObject.Id and the numeric
			// customer id from the billing row.
			if (cardInfoSplit[5] == "Y") 
				ObjectFactory.GetInstance<ICreditCard>().ReassignPendingTransactions(cardInfoObject.Id, Int32.Parse(customerInfo.CustomerId));
		}

		/// <summary>
		/// bankInfo is comma-separated: 0 token, 2 last four, 3 auto-process flag, 4 auto day.
		/// Access control and token prefixing work as in ProcessCard.
		/// </summary>
		[WebMethod]
		public static void ProcessBank(string bankInfo, string customerNumber, string accountName)
		{
			_TestUserIsCustomer(customerNumber, accountName);
			BankPaymentInfo bankPaymentInfo = new BankPaymentInfo();
			CustomerInfo customerInfo = new CustomerInfo();
			string[] bankInfoSplit = bankInfo.Split(new Char[] { ',' });
			bankPaymentInfo.CustomerNumber = customerNumber;
			bankPaymentInfo.Token = ((bankInfoSplit[0].Substring(0, 4) != "mth_") ? "mth_" + bankInfoSplit[0] : bankInfoSplit[0]);
			bankPaymentInfo.LastFourDigits = bankInfoSplit[2];
			bankPaymentInfo.UseForAutoProcess = bankInfoSplit[3] == "Y";
			bankPaymentInfo.AutoProcessDay = int.Parse(bankInfoSplit[4]);

			customerInfo = getCustomerInfo(customerNumber);
			MerchantHandler merchHandler = new MerchantHandler(Database.GetConnStrMain());
			MerchantInfo merchantInfo = merchHandler.FetchMerchantInfoForCustomer(customerNumber);
			PaymentProcessor processor = MerchantHandler.CreateProcessor(merchantInfo, Database.GetConnStrMain());
			bankPaymentInfo.CustomerBillId = int.Parse(customerInfo.CustomerBillId);
			bankPaymentInfo.MerchantId = merchantInfo.MerchantId;
			bankPaymentInfo.Address = customerInfo.Bill_Address1;
			bankPaymentInfo.MaxNonRecurAmount = 0;

			IPaymentInfo paymentInfo = processor.GetPaymentInfo(bankPaymentInfo.Token);
			bankPaymentInfo.AccountName = paymentInfo.AccountName;
			// The routing number and account type come from the processor's stored record for the
			// token, not from the browser.
			bankPaymentInfo.BankCode = paymentInfo.RoutingNumber;
			bankPaymentInfo.SavingsOrChecking = paymentInfo.SavingsOrChecking;
			PaymentClient client = new PaymentClient(Database.GetConnStrMain(), accountName);
			client.AddBank(bankPaymentInfo);
		}

		#region Class CustomerInfo

		/// <summary>
		/// Carries the billing row from getCustomerInfo into the Forte button attributes and the
		/// web methods. CustomerName and CustomerToken are filled by Page_Load and are not part of
		/// the row.
		/// </summary>
		private class CustomerInfo
		{
			public string CustomerId;
			public string CustomerName;
			public string CustomerNumber;
			public string CustomerToken;
			public string CustomerBillId;
			public string Business_Name; //alias for customer name
			public string Bill_Address1;
			public string Bill_Address2;
			public string Bill_City;
			public string Bill_State;
			public string Bill_ZipCode;
			public string Bill_ZIP4;
			public string Bill_Phone1;
			public string Bill_Phone2;
			public string Bill_Country;
		}

		#endregion

		/// <summary>
		/// Resets both checkout URLs to the Forte defaults, then lets a JSON object in the merchant
		/// options override them by property name, compared without regard to case.
		/// </summary>
		private void SetMerchOptions(string merchOptions)
		{
			URL_TEST = "https://sandbox.forte.net/checkout/v2/js";
			URL_LIVE = "https://checkout.forte.net/v2/js";
			if (string.IsNullOrEmpty(merchOptions))
				return;

			try
			{ 
				Newtonsoft.Json.Linq.JObject jPortal = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(merchOptions);
				if (jPortal != null)
				{
					int found = 0;
					foreach (Newtonsoft.Json.Linq.JToken t in jPortal.Children())
					{
						// Each child of a JObject is a JProperty, so this cast holds for parsed
						// objects.
						Newtonsoft.Json.Linq.JProperty jProperty = (Newtonsoft.Json.Linq.JProperty)t;
						switch (jProperty.Name.ToUpper())
						{
							case "CHECKOUTURLLIVE":
								URL_LIVE = jProperty.Value.ToString();
								// Bit 1 marks the live URL and bit 2 the test URL. Once both are
								// seen (3), the loop stops, so later duplicate properties are
								// ignored.
								found |= 1;
								break;
							case "CHECKOUTURLTEST":
								URL_TEST = jProperty.Value.ToString();
								found |= 2;
								break;
						}
						if (found == 3)
							break;
					}
				}
			}
			catch (Exception)
			{
				/* JSON text not present, just use the defaults. */
			}
		}
	}
}
