<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.home.customer_manage" Title="Manage Customers" %>
<%@ Import Namespace="Authentication" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>Manage Customers</h1>
    <asp:HiddenField ID="hfAccount_Id" runat="server" />
    <asp:SqlDataSource ID="sqlCustomers" runat="server"
        SelectCommand="SELECT c.Customer_Number, c.Customer_Name FROM WS_CustomerList cl INNER JOIN AR_Customer c ON c.Customer_Id = cl.Customer_Id WHERE cl.Account_Id = @Account_Id ORDER BY c.Customer_Number">
        <SelectParameters>
            <asp:ControlParameter Name="Account_Id" ControlID="hfAccount_Id" PropertyName="Value" Type="Int32" />
        </SelectParameters>
    </asp:SqlDataSource>
    <h2>Your customers</h2>
    <telerik:RadGrid ID="rgCustomers" runat="server" DataSourceID="sqlCustomers" AutoGenerateColumns="false"
        OnItemCommand="rgCustomers_ItemCommand">
        <MasterTableView NoMasterRecordsText="No customers are linked to your login.">
            <Columns>
                <telerik:GridBoundColumn DataField="Customer_Number" HeaderText="Customer Number" />
                <telerik:GridBoundColumn DataField="Customer_Name" HeaderText="Name" />
                <telerik:GridTemplateColumn UniqueName="Select">
                    <ItemTemplate>
                        <asp:LinkButton ID="lbSelect" runat="server" CommandName="CMD_CustSelect"
                            CommandArgument='<%# Eval("Customer_Number") %>' Text="Select" CausesValidation="false" />
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridTemplateColumn UniqueName="Delete">
                    <ItemTemplate>
                        <asp:LinkButton ID="lbDelete" runat="server" CommandName="CMD_CustDelete"
                            CommandArgument='<%# Eval("Customer_Number") %>' Text="Remove" CausesValidation="false"
                            OnClientClick="return confirm('Remove this customer from your login?');" />
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <h2>Web users of this customer</h2>
    <telerik:RadGrid ID="UsersGrid" runat="server" AutoGenerateColumns="false">
        <MasterTableView NoMasterRecordsText="No web users.">
            <Columns>
                <telerik:GridBoundColumn DataField="ContactName" HeaderText="Contact" />
                <telerik:GridBoundColumn DataField="AccountName" HeaderText="Login" />
                <telerik:GridBoundColumn DataField="LastLogin" HeaderText="Last Login" DataFormatString="{0:g}" />
                <telerik:GridTemplateColumn UniqueName="Active" HeaderText="Status">
                    <ItemTemplate>
                        <%# GetActiveLabel(Container.DataItem as WebAccount) %><%# GetActiveLink(((WebAccount)Container.DataItem).Inactive, ((WebAccount)Container.DataItem).AccountId) %>
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
</asp:Content>
<asp:Content ContentPlaceHolderID="cphScripts" runat="server">
    <script type="text/javascript">
        // Sets a web user inactive or active through UserAccount/SetInactive and shows the new state in its row.
        (function () {
            var links = document.querySelectorAll('a.activate-link');
            for (var i = 0; i < links.length; i++)
                links[i].onclick = function () {
                    var link = this;
                    var inactive = link.innerHTML == '<%= DeactivateLink %>';
                    var request = new XMLHttpRequest();
                    request.open('POST', '<%= SetInactiveUrl %>');
                    request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
                    request.onload = function () {
                        if (request.status != 200 || request.responseText != 'true') return;
                        link.parentNode.querySelector('.active-label').innerHTML = inactive ? '<%= InactiveLabel %>' : '<%= ActiveLabel %>';
                        link.innerHTML = inactive ? '<%= ActivateLink %>' : '<%= DeactivateLink %>';
                    };
                    request.send('accountId=' + link.getAttribute('data-account-id') + '&inactive=' + inactive);
                    return false;
                };
        })();
    </script>
</asp:Content>
