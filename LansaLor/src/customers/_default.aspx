<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.customers._default" Title="Select Customer" %>
<%@ Register TagPrefix="html" Namespace="System.Web.UI.HtmlControls" Assembly="HtmlIframe" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <asp:HiddenField ID="hfCustomerNum" runat="server" />
    <ajaxToolkit:CollapsiblePanelExtender ID="cpeOverview" runat="server" TargetControlID="pnlCustomerOverview"
        CollapseControlID="btnOverview" ExpandControlID="btnOverview" SuppressPostBack="true" />
    <ajaxToolkit:CollapsiblePanelExtender ID="cpeAccount" runat="server" TargetControlID="pnlCustomerAccountDetails"
        CollapseControlID="btnAccount" ExpandControlID="btnAccount" SuppressPostBack="true" Collapsed="true" />

    <asp:Button ID="btnOverview" runat="server" Text="Sub-Accounts" UseSubmitBehavior="false" />
    <asp:Panel ID="pnlCustomerOverview" runat="server">
        <telerik:RadGrid ID="RadGridPaidInvoices" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false"
            OnItemCommand="RadGridPaidInvoices_ItemCommand">
            <MasterTableView NoMasterRecordsText="This master account has no sub-accounts.">
                <Columns>
                    <telerik:GridTemplateColumn HeaderText="Customer">
                        <ItemTemplate>
                            <asp:LinkButton runat="server" CommandName="CMD_Select" CommandArgument='<%# Eval("CustomerNumber") %>'
                                Text='<%# Eval("CustomerNumber") %>' CausesValidation="false" />
                        </ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn HeaderText="Name" DataField="CustomerName" />
                    <telerik:GridBoundColumn HeaderText="Address" DataField="SiteAddress" />
                    <telerik:GridBoundColumn HeaderText="City" DataField="SiteCity" />
                    <telerik:GridBoundColumn HeaderText="State" DataField="SiteState" />
                    <telerik:GridBoundColumn HeaderText="Postcode" DataField="SitePostal" />
                    <telerik:GridBoundColumn HeaderText="Account" DataField="AlarmAccount" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" />
    </asp:Panel>

    <asp:Button ID="btnAccount" runat="server" Text="Account Details" UseSubmitBehavior="false" />
    <asp:Panel ID="pnlCustomerAccountDetails" runat="server">
        <asp:Panel ID="pnlCustomerDetails" runat="server" Visible="false">
            <table class="invoice-head">
                <tr>
                    <td><asp:Label ID="lblCustNum" runat="server" /></td>
                    <td>
                        Current Balance Due: <asp:Label ID="lblCurrentBalDue" runat="server" /><br />
                        Active RMR: <asp:Label ID="lblActiveRMR" runat="server" /><br />
                        Customer Type: <asp:Label ID="lblCustType" runat="server" /><br />
                        Auto Pay: <asp:Label ID="lblAutoPay" runat="server" /><br />
                        Collection Status: <asp:Label ID="lblCollectionStatus" runat="server" /><br />
                        <asp:Label ID="lblLastStatement" runat="server" /><asp:Label ID="lblsales" runat="server" />
                        Branch: <asp:Label ID="lblCustomerBranch" runat="server" /><br />
                        Status: <asp:Label ID="lblCustomerStatus" runat="server" />
                    </td>
                </tr>
            </table>
            <table class="tabs">
                <tr id="trInvoices" runat="server">
                    <td>Billing:</td>
                    <td>
                        <asp:LinkButton ID="lbIOpen" runat="server" Text="Open Invoices" OnClick="lbIOpen_Click" />
                        <asp:LinkButton ID="lbIPaid" runat="server" Text="Paid Invoices" OnClick="lbIPaid_Click" />
                        <asp:LinkButton ID="lbPayments" runat="server" Text="Payments" OnClick="lbPayments_Click" />
                        <asp:LinkButton ID="lbLedger" runat="server" Text="Ledger" OnClick="lbLedger_Click" />
                    </td>
                </tr>
                <tr id="trTickets" runat="server">
                    <td>Service:</td>
                    <td>
                        <asp:LinkButton ID="lbTOpen" runat="server" Text="Open Tickets" OnClick="lbTOpen_Click" />
                        <asp:LinkButton ID="lbTClosed" runat="server" Text="Closed Tickets" OnClick="lbTClosed_Click" />
                        <asp:HyperLink ID="lbTNew" runat="server" Text="New Ticket" />
                    </td>
                </tr>
                <tr>
                    <td>Customer:</td>
                    <td>
                        <asp:LinkButton ID="lbCView" runat="server" Text="Contacts" OnClick="lbCView_Click" />
                        <asp:LinkButton ID="lbRecurring" runat="server" Text="Recurring" OnClick="lbRecurring_Click" />
                        <asp:LinkButton ID="lbCustomerNotes" runat="server" Text="Notes" OnClick="lbCustomerNotes_Click" />
                    </td>
                </tr>
            </table>

            <asp:Panel ID="pnlIOpen" runat="server" Visible="false">
                <h3>Open Invoices</h3>
                <telerik:RadGrid ID="radIOpen" runat="server" DataSourceID="sqlIOpen" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No open invoices.">
                        <Columns>
                            <telerik:GridHyperLinkColumn HeaderText="Invoice" DataTextField="Invoice_Number" DataNavigateUrlFields="Invoice_Number"
                                DataNavigateUrlFormatString="~/invoices/Invoice.aspx?invoice={0}" />
                            <telerik:GridBoundColumn HeaderText="Date" DataField="Invoice_Date" DataFormatString="{0:d}" />
                            <telerik:GridBoundColumn HeaderText="Amount" DataField="Amount" DataFormatString="{0:C2}" />
                            <telerik:GridBoundColumn HeaderText="Net Due" DataField="Net_Due" DataFormatString="{0:C2}" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlIOpen" runat="server" SelectCommand="SELECT i.Invoice_Number, i.Invoice_Date, i.Amount, i.Net_Due
                    FROM AR_Invoice i INNER JOIN AR_Customer c ON c.Customer_Id = i.Customer_Id
                    WHERE c.Customer_Number = @ID AND i.Net_Due > 0 AND i.Complete = 'Y' ORDER BY i.Invoice_Date DESC">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
            </asp:Panel>

            <asp:Panel ID="pnlIPaid" runat="server" Visible="false">
                <h3>Paid Invoices</h3>
                <telerik:RadGrid ID="radIPaid" runat="server" DataSourceID="sqlIPaid" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No paid invoices.">
                        <Columns>
                            <telerik:GridHyperLinkColumn HeaderText="Invoice" DataTextField="Invoice_Number" DataNavigateUrlFields="Invoice_Number"
                                DataNavigateUrlFormatString="~/invoices/Invoice.aspx?invoice={0}" />
                            <telerik:GridBoundColumn HeaderText="Date" DataField="Invoice_Date" DataFormatString="{0:d}" />
                            <telerik:GridBoundColumn HeaderText="Amount" DataField="Amount" DataFormatString="{0:C2}" />
                            <telerik:GridBoundColumn HeaderText="Paid On" DataField="Payment_Date" DataFormatString="{0:d}" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlIPaid" runat="server" SelectCommand="SELECT i.Invoice_Number, i.Invoice_Date, i.Amount, i.Payment_Date
                    FROM AR_Invoice i INNER JOIN AR_Customer c ON c.Customer_Id = i.Customer_Id
                    WHERE c.Customer_Number = @ID AND i.Net_Due = 0 ORDER BY i.Invoice_Date DESC">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
            </asp:Panel>

            <asp:Panel ID="pnlPayments" runat="server" Visible="false">
                <h3>Payments</h3>
                <telerik:RadGrid ID="radPayments" runat="server" DataSourceID="sqlPayments" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No payments.">
                        <Columns>
                            <telerik:GridBoundColumn HeaderText="Date" DataField="Transaction_Date" DataFormatString="{0:d}" />
                            <telerik:GridBoundColumn HeaderText="Method" DataField="Payment_Method" />
                            <telerik:GridBoundColumn HeaderText="Check Number" DataField="Check_Number" />
                            <telerik:GridBoundColumn HeaderText="Amount" DataField="Amount" DataFormatString="{0:C2}" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlPayments" runat="server" SelectCommand="SELECT dc.Transaction_Date, pm.Description AS Payment_Method, dc.Check_Number, dc.Amount
                    FROM AR_Deposit_Check dc INNER JOIN AR_Customer c ON c.Customer_Id = dc.Customer_Id
                    LEFT OUTER JOIN AR_Payment_Method pm ON pm.Payment_Method_Id = dc.Payment_Method_Id
                    WHERE c.Customer_Number = @ID ORDER BY dc.Transaction_Date DESC">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
            </asp:Panel>

            <asp:Panel ID="pnlLedger" runat="server" Visible="false">
                <h3>Ledger</h3>
                <telerik:RadGrid ID="radLedger" runat="server" AutoGenerateColumns="false" OnNeedDataSource="_HandleLedgerNeedsDataSource"
                    OnDataBound="radLedger_DataBound">
                    <MasterTableView NoMasterRecordsText="No transactions.">
                        <Columns>
                            <telerik:GridBoundColumn HeaderText="Date" DataField="Trans_Date" DataFormatString="{0:d}" />
                            <telerik:GridBoundColumn HeaderText="Type" DataField="Trans_Type" />
                            <telerik:GridBoundColumn HeaderText="Description" DataField="Trans_Description" />
                            <telerik:GridBoundColumn HeaderText="Amount" DataField="Amount" DataFormatString="{0:C2}" />
                            <telerik:GridBoundColumn HeaderText="Balance" DataField="RunningTotal" DataFormatString="{0:C2}" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
            </asp:Panel>

            <asp:Panel ID="pnlTOpen" runat="server" Visible="false">
                <h3>Open Service Tickets</h3>
                <telerik:RadGrid ID="radTOpen" runat="server" DataSourceID="sqlTOpen" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No open tickets.">
                        <Columns>
                            <telerik:GridHyperLinkColumn HeaderText="Ticket" DataTextField="Ticket_Number" DataNavigateUrlFields="Ticket_Number"
                                DataNavigateUrlFormatString="~/service_tickets/service.aspx?ticket={0}" />
                            <telerik:GridBoundColumn HeaderText="Created" DataField="Creation_Date" DataFormatString="{0:d}" />
                            <telerik:GridBoundColumn HeaderText="Problem" DataField="Problem" />
                            <telerik:GridBoundColumn HeaderText="Scheduled For" DataField="Scheduled_For" DataFormatString="{0:g}" />
                            <telerik:GridBoundColumn HeaderText="Comments" DataField="CustomerComments" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlTOpen" runat="server" SelectCommand="SELECT t.Ticket_Number, t.Creation_Date, p.Description AS Problem, t.Scheduled_For, t.CustomerComments
                    FROM SV_Service_Ticket t INNER JOIN AR_Customer c ON c.Customer_Id = t.Customer_Id
                    LEFT OUTER JOIN SV_Problem p ON p.Problem_Id = t.Problem_Id
                    WHERE c.Customer_Number = @ID AND t.Ticket_Status <> 'CL' ORDER BY t.Creation_Date DESC">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
            </asp:Panel>

            <asp:Panel ID="pnlTClosed" runat="server" Visible="false">
                <h3>Closed Service Tickets</h3>
                <telerik:RadGrid ID="radTClosed" runat="server" DataSourceID="sqlTClosed" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No closed tickets.">
                        <Columns>
                            <telerik:GridHyperLinkColumn HeaderText="Ticket" DataTextField="Ticket_Number" DataNavigateUrlFields="Ticket_Number"
                                DataNavigateUrlFormatString="~/service_tickets/service.aspx?ticket={0}" />
                            <telerik:GridBoundColumn HeaderText="Created" DataField="Creation_Date" DataFormatString="{0:d}" />
                            <telerik:GridBoundColumn HeaderText="Problem" DataField="Problem" />
                            <telerik:GridBoundColumn HeaderText="Resolution" DataField="Resolution" />
                            <telerik:GridBoundColumn HeaderText="Closed" DataField="ClosedDate" DataFormatString="{0:d}" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlTClosed" runat="server" SelectCommand="SELECT t.Ticket_Number, t.Creation_Date, p.Description AS Problem, r.Description AS Resolution, t.ClosedDate
                    FROM SV_Service_Ticket t INNER JOIN AR_Customer c ON c.Customer_Id = t.Customer_Id
                    LEFT OUTER JOIN SV_Problem p ON p.Problem_Id = t.Problem_Id LEFT OUTER JOIN SV_Resolution r ON r.Resolution_Id = t.Resolution_Id
                    WHERE c.Customer_Number = @ID AND t.Ticket_Status = 'CL' ORDER BY t.ClosedDate DESC">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
            </asp:Panel>

            <asp:Panel ID="pnlContacts" runat="server" Visible="false">
                <h3>Contacts</h3>
                <telerik:RadGrid ID="radContacts" runat="server" DataSourceID="sqlContacts" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No contacts.">
                        <Columns>
                            <telerik:GridBoundColumn HeaderText="Name" DataField="Contact_Name" />
                            <telerik:GridBoundColumn HeaderText="Phone" DataField="Phone" />
                            <telerik:GridBoundColumn HeaderText="E-mail" DataField="E_Mail" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlContacts" runat="server" SelectCommand="SELECT cc.Contact_Name, cc.Phone, cc.E_Mail
                    FROM AR_Customer_Contact cc INNER JOIN AR_Customer c ON c.Customer_Id = cc.Customer_Id
                    WHERE c.Customer_Number = @ID AND cc.Inactive <> 'Y' ORDER BY cc.Contact_Name">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
            </asp:Panel>

            <asp:Panel ID="pnlRecurring" runat="server" Visible="false">
                <h3>Recurring Charges</h3>
                <telerik:RadGrid ID="radRecurring" runat="server" DataSourceID="sqlRecurring" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No recurring charges.">
                        <Columns>
                            <telerik:GridBoundColumn HeaderText="Description" DataField="Description" />
                            <telerik:GridBoundColumn HeaderText="Site" DataField="Site_Name" />
                            <telerik:GridBoundColumn HeaderText="Monthly" DataField="Monthly_Amount" DataFormatString="{0:C2}" />
                            <telerik:GridBoundColumn HeaderText="Since" DataField="Cycle_Start_Date" DataFormatString="{0:d}" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlRecurring" runat="server" SelectCommand="SELECT r.Description, st.Business_Name AS Site_Name, r.Monthly_Amount, r.Cycle_Start_Date
                    FROM AR_Customer_Recurring r INNER JOIN AR_Customer c ON c.Customer_Id = r.Customer_Id
                    LEFT OUTER JOIN AR_Customer_Site st ON st.Customer_Site_Id = r.Customer_Site_Id
                    WHERE c.Customer_Number = @ID ORDER BY r.Cycle_Start_Date">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
            </asp:Panel>

            <asp:Panel ID="pnlNotes" runat="server" Visible="false">
                <h3>Notes</h3>
                <telerik:RadGrid ID="radNotes" runat="server" DataSourceID="sqlNotes" AutoGenerateColumns="false">
                    <MasterTableView NoMasterRecordsText="No notes.">
                        <Columns>
                            <telerik:GridBoundColumn HeaderText="Date" DataField="Entered_Date" DataFormatString="{0:g}" />
                            <telerik:GridBoundColumn HeaderText="By" DataField="UserCode" />
                            <telerik:GridBoundColumn HeaderText="Note" DataField="Notes" />
                        </Columns>
                    </MasterTableView>
                </telerik:RadGrid>
                <asp:SqlDataSource ID="sqlNotes" runat="server" SelectCommand="SELECT n.Entered_Date, n.UserCode, n.Notes
                    FROM AR_Customer_Notes n INNER JOIN AR_Customer c ON c.Customer_Id = n.Customer_Id
                    WHERE c.Customer_Number = @ID ORDER BY n.Entered_Date DESC, n.Customer_Notes_Id DESC">
                    <SelectParameters><asp:ControlParameter Name="ID" ControlID="hfCustomerNum" PropertyName="Value" /></SelectParameters>
                </asp:SqlDataSource>
                <asp:Panel ID="pnlNotesAdd" runat="server">
                    <asp:TextBox ID="txtNote" runat="server" TextMode="MultiLine" Rows="3" Columns="60" /><br />
                    <asp:Button ID="btnAddNote" runat="server" Text="Add Note" OnClick="lbAddNote_Click" />
                    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
                </asp:Panel>
            </asp:Panel>

            <asp:Panel ID="pnlIframe" runat="server" Visible="false">
                <html:HtmlIframe ID="ifDetails2" runat="server" />
            </asp:Panel>
        </asp:Panel>
    </asp:Panel>
</asp:Content>
