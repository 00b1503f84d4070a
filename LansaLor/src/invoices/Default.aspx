<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.invoices._default" Title="Invoices" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1><asp:Label ID="radgrid_invoices_label" runat="server" /></h1>
    <div class="subnav">
        <a href="Default.aspx">Open Invoices</a>
        <a href="Default.aspx?HIST=Y">Paid Invoices</a>
    </div>
    <telerik:RadGrid ID="RadGridOpenInvoices" runat="server" AutoGenerateColumns="false">
        <MasterTableView NoMasterRecordsText="There are no open invoices.">
            <Columns>
                <telerik:GridTemplateColumn HeaderText="Pay">
                    <ItemTemplate><input type="checkbox" class="pay-invoice" value="<%# Eval("Invoice_Number") %>" /></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridHyperLinkColumn HeaderText="Invoice" DataTextField="Invoice_Number" DataNavigateUrlFields="Invoice_Number"
                    DataNavigateUrlFormatString="~/invoices/Invoice.aspx?invoice={0}" />
                <telerik:GridBoundColumn HeaderText="Date" DataField="Invoice_Date" DataFormatString="{0:d}" />
                <telerik:GridBoundColumn HeaderText="Description" DataField="Inv_Desc_Code" />
                <telerik:GridBoundColumn HeaderText="Site" DataField="Sub_business_Name" />
                <telerik:GridBoundColumn HeaderText="Account" DataField="Alarm_Account" />
                <telerik:GridBoundColumn HeaderText="Amount" DataField="Amount" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn HeaderText="Net Due" DataField="Net_Due" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn HeaderText="Pending" DataField="Pending_Payment" DataFormatString="{0:C2}" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <telerik:RadGrid ID="RadGridPaidInvoices" runat="server" AutoGenerateColumns="false">
        <MasterTableView NoMasterRecordsText="There are no paid invoices.">
            <Columns>
                <telerik:GridHyperLinkColumn HeaderText="Invoice" DataTextField="Invoice_Number" DataNavigateUrlFields="Invoice_Number"
                    DataNavigateUrlFormatString="~/invoices/Invoice.aspx?invoice={0}" />
                <telerik:GridBoundColumn HeaderText="Date" DataField="Invoice_Date" DataFormatString="{0:d}" />
                <telerik:GridBoundColumn HeaderText="Description" DataField="Inv_Desc_Code" />
                <telerik:GridBoundColumn HeaderText="Site" DataField="Sub_business_Name" />
                <telerik:GridBoundColumn HeaderText="Account" DataField="Alarm_Account" />
                <telerik:GridBoundColumn HeaderText="Amount" DataField="Amount" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn HeaderText="Paid On" DataField="Payment_Date" DataFormatString="{0:d}" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <%-- The ticked invoices go to the payment page as "n~n~n" (payment_methods/payment.aspx reads SelectedInvoices). --%>
    <asp:HiddenField ID="SelectedInvoices" runat="server" />
    <asp:Button ID="PaySelectedInvoicesButton" runat="server" Text="Pay Selected Invoices" PostBackUrl="~/payment_methods/payment.aspx"
        OnClientClick="if (!SelectInvoicesToPay()) return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="cphScripts" runat="server">
    <script type="text/javascript">
        function SelectInvoicesToPay() {
            var boxes = document.querySelectorAll('input.pay-invoice:checked'), numbers = [];
            for (var i = 0; i < boxes.length; i++) numbers.push(boxes[i].value);
            if (numbers.length == 0) { alert('Tick the invoices to pay.'); return false; }
            document.getElementById('<%= SelectedInvoices.ClientID %>').value = numbers.join('~');
            return true;
        }
    </script>
</asp:Content>
