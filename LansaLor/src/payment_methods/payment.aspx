<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.payment_methods.payment" Title="Make a Payment" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Make a Payment</h1>
    <telerik:RadGrid ID="InvoicesToPayGrid" runat="server" AutoGenerateColumns="false">
        <MasterTableView>
            <Columns>
                <telerik:GridBoundColumn DataField="Invoice_Number" HeaderText="Invoice" />
                <telerik:GridBoundColumn DataField="Invoice_Date" HeaderText="Date" />
                <telerik:GridBoundColumn DataField="Due_Date" HeaderText="Due" />
                <telerik:GridBoundColumn DataField="Invoice_Description" HeaderText="Description" />
                <telerik:GridBoundColumn DataField="Amount" HeaderText="Amount" />
                <telerik:GridBoundColumn DataField="Net_Due" HeaderText="Net Due" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <asp:UpdatePanel ID="upPnl" runat="server">
        <ContentTemplate>
            <asp:Panel ID="pnlPay" runat="server">
                <p>
                    Credit cards<br />
                    <asp:ListBox ID="lbCreditCard" runat="server" Rows="3" />
                    <asp:HyperLink ID="hlAddNewCC" runat="server" NavigateUrl="~/payment_methods/_default.aspx?add=cc" Text="Add Credit Card" />
                </p>
                <div id="lblExpiredCreditCardsMsg" runat="server" class="error"></div>
                <p>
                    Bank accounts<br />
                    <asp:ListBox ID="lbBankAccount" runat="server" Rows="3" />
                    <asp:HyperLink ID="Hyperlink1" runat="server" NavigateUrl="~/payment_methods/_default.aspx?add=b" Text="Add Bank Account" />
                </p>
                <p>
                    Amount to pay <asp:TextBox ID="txtPayAmount" runat="server" /><br />
                    <asp:Label ID="lblMaxAmount" runat="server" CssClass="hint" />
                </p>
                <div id="lblSubmitErrorMsg" runat="server" class="error"></div>
                <asp:Button ID="btnSubmit" runat="server" Text="Submit" OnClick="btnSubmit_Click" />
                <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
            </asp:Panel>
            <asp:Panel ID="pnlConfirm" runat="server" Visible="false">
                <p><asp:Label ID="lblConfirmMessage" runat="server" /></p>
                <p><asp:Label ID="lblConfirmErrorMsg" runat="server" CssClass="error" /></p>
                <table>
                    <tr><td>Invoices</td><td><asp:Label ID="lblConfirmInvoice" runat="server" /></td></tr>
                    <tr><td>Payment method</td><td><asp:Label ID="lblConfirmPayment" runat="server" /></td></tr>
                    <tr><td>Account</td><td><asp:Label ID="lblConfirmAccount" runat="server" /></td></tr>
                    <tr><td>Amount</td><td><asp:Label ID="lblConfirmAmount" runat="server" /></td></tr>
                </table>
                <asp:Button ID="btnConfirmSubmit" runat="server" Text="Confirm" OnClick="btnConfirmSubmit_Click" />
                <asp:Button ID="btnConfirmCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
                <asp:Button ID="btnConfirmGoBack" runat="server" Text="Go Back" OnClick="btnConfirmGoBack_Click" Visible="false" CausesValidation="false" />
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
