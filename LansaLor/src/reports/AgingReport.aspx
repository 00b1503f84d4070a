<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.reports.AgingReport" Title="Aging Report" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Aging Report</h1>
    <div class="noprint">
        <asp:HyperLink ID="HyperLinkPrintableVersion" runat="server" NavigateUrl="~/reports/AgingReport.aspx?CMD=PRT" Target="_blank" Text="Printable Version" />
    </div>
    <telerik:RadGrid ID="rgCustomers" runat="server" AutoGenerateColumns="false">
        <MasterTableView NoMasterRecordsText="No aged balances.">
            <Columns>
                <telerik:GridBoundColumn HeaderText="Customer" DataField="Customer_Number" />
                <telerik:GridBoundColumn HeaderText="Name" DataField="Customer_Name" />
                <telerik:GridBoundColumn HeaderText="Current" DataField="Bal_Current" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn DataField="Bucket_1" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn DataField="Bucket_2" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn DataField="Bucket_3" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn DataField="Bucket_4" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn DataField="Bucket_5" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn HeaderText="Total" DataField="Total" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn HeaderText="Credits" DataField="Credits" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn HeaderText="Net Due" DataField="NetDue" DataFormatString="{0:C2}" />
                <telerik:GridBoundColumn HeaderText="Last Aged" DataField="Date_Last_Aged" DataFormatString="{0:d}" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
</asp:Content>
