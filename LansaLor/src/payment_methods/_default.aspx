<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.payment_methods._default" Title="Payment Methods" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Payment Methods</h1>
    <asp:UpdatePanel ID="upPnl" runat="server">
        <ContentTemplate>
            <asp:Panel ID="pnlPayForms" runat="server">
                <asp:Label ID="lblPayFormsMsg" runat="server" CssClass="message" />
                <div class="heading">Credit cards</div>
                <telerik:RadGrid ID="RadCreditCard" runat="server" AutoGenerateColumns="false" OnNeedDataSource="RadCreditCard_NeedDataSource"
                    OnDataBound="_HandleCCDataBound" OnItemCommand="RadCreditCard_ItemCommand">
                    <MasterTableView NoMasterRecordsText="No credit cards on file.">
                        <Columns>
                            <telerik:GridBoundColumn DataField="Card_Type" HeaderText="Type" />
                            <telerik:GridBoundColumn DataField="Card_Number" HeaderText="Card" />
                            <telerik:GridBoundColumn DataField="Account_Name" HeaderText="Name" />
                            <telerik:GridBoundColumn DataField="Expiration_Month" HeaderText="Exp. month" />
                            <telerik:GridBoundColumn DataField="Expiration_Year" HeaderText="Exp. year" />
                            <telerik:GridBoundColumn DataField="UsedForAutoProcess" HeaderText="Auto pay" />
                            <telerik:GridTemplateColumn UniqueName="CCEdit">
                                <ItemTemplate><asp:LinkButton runat="server" CommandName="EditCC" CommandArgument='<%# Eval("Card_Id") %>' Text="Edit" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridButtonColumn CommandName="Delete" Text="Delete" UniqueName="CCDelete" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <a href="_default.aspx?add=cc">Add a credit card</a>
                <div class="heading">Bank accounts</div>
                <telerik:RadGrid ID="RadBankAccounts" runat="server" AutoGenerateColumns="false" OnNeedDataSource="RadBankAccount_NeedDataSource"
                    OnDataBound="_HandleBanksDataBound" OnItemCommand="RadBankAccounts_ItemCommand">
                    <MasterTableView NoMasterRecordsText="No bank accounts on file.">
                        <Columns>
                            <telerik:GridBoundColumn DataField="Bank_Description" HeaderText="Bank" />
                            <telerik:GridBoundColumn DataField="Account_Number" HeaderText="Account" />
                            <telerik:GridBoundColumn DataField="Account_Name" HeaderText="Name" />
                            <telerik:GridBoundColumn DataField="UsedForAutoProcess" HeaderText="Auto pay" />
                            <telerik:GridTemplateColumn UniqueName="BankEdit">
                                <ItemTemplate><asp:LinkButton runat="server" CommandName="EditBank" CommandArgument='<%# Eval("Bank_Id") %>' Text="Edit" CausesValidation="false" /></ItemTemplate>
                            </telerik:GridTemplateColumn>
                            <telerik:GridButtonColumn CommandName="Delete" Text="Delete" UniqueName="BankDelete" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <a href="_default.aspx?add=b">Add a bank account</a>
            </asp:Panel>

            <asp:Panel ID="pnlAddCC" runat="server" Visible="false">
                <div class="heading">Add a credit card</div>
                <asp:Panel ID="PendingInvoicedTransactions" runat="server">
                    <asp:CheckBox ID="PendingCheckbox" runat="server" Text="Charge the pending payments of {0} to this card" />
                </asp:Panel>
                <asp:Panel ID="AutoBill" runat="server">
                    <asp:CheckBox ID="ckEFTCredit" runat="server" Text="Use this card for automatic payments" AutoPostBack="true"
                        OnCheckedChanged="ckEFTCredit_CheckedChanged" Checked="true" />
                </asp:Panel>
                <asp:Panel ID="AddCCAutoHoldDayPanel" runat="server">
                    Day of the month <asp:DropDownList ID="ddlAddCreditAutoDay" runat="server" />
                </asp:Panel>
                <asp:Panel ID="AddCCButtons" runat="server">
                    <asp:Button ID="btnForteCC" runat="server" Text="Enter card details" callback="forteCardSaved" OnClientClick="return false;" />
                    <asp:Button ID="btnCancelCredit" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
                </asp:Panel>
            </asp:Panel>

            <asp:Panel ID="pnlAddBank" runat="server" Visible="false" OnLoad="pnlAddBank_Load">
                <div class="heading">Add a bank account</div>
                <asp:Panel ID="BankAutoCheck" runat="server">
                    <asp:CheckBox ID="ckEFTBank" runat="server" Text="Use this account for automatic payments" AutoPostBack="true"
                        OnCheckedChanged="ckEFTBank_CheckedChanged" />
                </asp:Panel>
                <asp:Panel ID="AddBankAutoHoldDayPanel" runat="server">
                    <asp:Label ID="lblAutoDayAddBank" runat="server" Text="Day of the month" />
                    <asp:DropDownList ID="ddlAddBankAutoDay" runat="server" />
                </asp:Panel>
                <asp:Panel ID="AddBankButtons" runat="server">
                    <asp:Button ID="btnForteBank" runat="server" Text="Enter bank details" callback="forteBankSaved" OnClientClick="return false;" />
                    <asp:Button ID="btnCancelBank" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
                </asp:Panel>
            </asp:Panel>

            <asp:Panel ID="pnlEditCC" runat="server" Visible="false" OnLoad="pnlEditCC_Load">
                <div class="heading">Edit credit card</div>
                <asp:Panel ID="EditCreditType" runat="server">Card type <asp:Label ID="lblCardType" runat="server" /></asp:Panel>
                <asp:Panel ID="LastFour" runat="server">Last four digits <asp:Label ID="lblCardLastFour" runat="server" /></asp:Panel>
                <asp:Panel ID="EditCCName" runat="server">
                    Name on card <asp:TextBox ID="txtEditCCNameOnCard" runat="server" />
                    <asp:RequiredFieldValidator ID="rfvEditCCNameOnCard" runat="server" ControlToValidate="txtEditCCNameOnCard" ValidationGroup="EditCC"
                        Text="Required" CssClass="error" />
                </asp:Panel>
                <asp:Panel ID="EditCCExp" runat="server">
                    Expires <asp:DropDownList ID="ddlEditCCExpireMonth" runat="server" /> <asp:DropDownList ID="ddlEditCCExpireYear" runat="server" />
                </asp:Panel>
                <asp:Panel ID="EditCCAddress" runat="server">
                    Billing address <asp:TextBox ID="txtEditCCBillingAddress" runat="server" />
                    <asp:RequiredFieldValidator ID="revEditCCBillingAddress" runat="server" ControlToValidate="txtEditCCBillingAddress" ValidationGroup="EditCC"
                        Text="Required" CssClass="error" />
                </asp:Panel>
                <asp:Panel ID="EditCCZip" runat="server">
                    Postal code <asp:TextBox ID="txtEditCCPostalCode" runat="server" />
                    <asp:RegularExpressionValidator ID="revEditCCPostalCode" runat="server" ControlToValidate="txtEditCCPostalCode" ValidationGroup="EditCC"
                        ValidationExpression="[A-Za-z0-9 -]{3,10}" Text="Invalid" CssClass="error" />
                    <asp:RequiredFieldValidator ID="rfvEditCCPostalCode" runat="server" ControlToValidate="txtEditCCPostalCode" ValidationGroup="EditCC"
                        Text="Required" CssClass="error" />
                </asp:Panel>
                <asp:Panel ID="EditCCAutoPay" runat="server">
                    <asp:CheckBox ID="ckEditCCBillPay" runat="server" Text="Use this card for automatic payments" AutoPostBack="true"
                        OnCheckedChanged="ckEditCCBillPay_CheckedChanged" />
                </asp:Panel>
                <asp:Panel ID="EditCCAutoHoldDayPanel" runat="server">
                    Day of the month <asp:DropDownList ID="ddlEditCreditAutoDay" runat="server" />
                </asp:Panel>
                <asp:Panel ID="EditCCButtons" runat="server">
                    <asp:Button ID="btnEditCCSubmit" runat="server" Text="Save" OnClick="btnEditCCSubmit_Click" ValidationGroup="EditCC" />
                    <asp:Button ID="btnEditCCCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
                </asp:Panel>
                <asp:Label ID="lblEditCCMsg" runat="server" CssClass="error" />
            </asp:Panel>

            <asp:Panel ID="pnlEditBank" runat="server" Visible="false" OnLoad="pnlEditBank_Load">
                <div class="heading">Edit bank account</div>
                <asp:Panel ID="EditBankRouting" runat="server">
                    <asp:Label ID="EditRoutingNumberLabel" runat="server" /> <asp:Label ID="lblRoutingNumber" runat="server" />
                </asp:Panel>
                <asp:Panel ID="EditBankAcctNum" runat="server">Account number <asp:Label ID="lblAccountNumber" runat="server" /></asp:Panel>
                <asp:Panel ID="EditBankName" runat="server">Bank <asp:Label ID="lblBankNameEdit" runat="server" /></asp:Panel>
                <asp:Panel ID="EditBankAcctName" runat="server">
                    Name on account <asp:TextBox ID="txtNameonAccountEdit" runat="server" />
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtNameonAccountEdit" ValidationGroup="EditBank"
                        Text="Required" CssClass="error" />
                </asp:Panel>
                <asp:Panel ID="EditBankType" runat="server">
                    <asp:RadioButton ID="rbCheckingEdit" runat="server" GroupName="BankType" Text="Checking" />
                    <asp:RadioButton ID="rbSavingsEdit" runat="server" GroupName="BankType" Text="Savings" />
                </asp:Panel>
                <asp:Panel ID="EditBankAutoPay" runat="server">
                    <asp:CheckBox ID="ckEFTBankEdit" runat="server" Text="Use this account for automatic payments" AutoPostBack="true"
                        OnCheckedChanged="ckEFTBankEdit_CheckedChanged" />
                </asp:Panel>
                <asp:Panel ID="EditBankAutoHoldDayPanel" runat="server">
                    <asp:Label ID="lblAutoDayEditBank" runat="server" Text="Day of the month" />
                    <asp:DropDownList ID="ddlEditBankAutoDay" runat="server" />
                </asp:Panel>
                <asp:Panel ID="EditBankButtons" runat="server">
                    <asp:Button ID="btnSubmitBankEdit" runat="server" Text="Save" OnClick="btnSubmitBankEdit_Click" ValidationGroup="EditBank" />
                    <asp:Button ID="btnCancelBankEdit" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
                </asp:Panel>
                <asp:Label ID="lblBankMsgEdit" runat="server" CssClass="error" />
            </asp:Panel>
            <asp:HiddenField ID="hfMessage" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="cphScripts" runat="server">
    <script type="text/javascript">
        // Forte Checkout hands each saved card or bank account to the button's callback; the page methods store it.
        function forteValue(id, fallback) {
            var el = document.getElementById(id);
            return el ? (el.type === 'checkbox' ? (el.checked ? 'Y' : 'N') : el.value) : fallback;
        }
        function forteStore(method, info, data) {
            var message = document.getElementById('<%= hfMessage.ClientID %>');
            fetch(location.pathname + '/' + method, {
                method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json; charset=utf-8' },
                body: JSON.stringify({ customerNumber: '<%= HttpUtility.JavaScriptStringEncode(AppUser.Customer_Number) %>',
                    accountName: '<%= HttpUtility.JavaScriptStringEncode(AppUser.Account_Name) %>', [info]: data })
            }).then(function (r) {
                if (r.ok) location.href = location.pathname;
                else r.text().then(function (t) { message.value = t; alert('The payment method could not be saved.'); });
            });
        }
        function forteCardSaved(e) {
            var r = JSON.parse(e.data);
            if (r.event !== 'success') return;
            forteStore('ProcessCard', 'cardInfo', [r.paymethod_token, r.method_used, r.last_4, r.expire_month, r.expire_year,
                forteValue('<%= PendingCheckbox.ClientID %>', 'N'), forteValue('<%= ckEFTCredit.ClientID %>', 'N'),
                forteValue('<%= ddlAddCreditAutoDay.ClientID %>', '0')].join(','));
        }
        function forteBankSaved(e) {
            var r = JSON.parse(e.data);
            if (r.event !== 'success') return;
            forteStore('ProcessBank', 'bankInfo', [r.paymethod_token, r.method_used, r.last_4,
                forteValue('<%= ckEFTBank.ClientID %>', 'N'), forteValue('<%= ddlAddBankAutoDay.ClientID %>', '0')].join(','));
        }
    </script>
</asp:Content>
