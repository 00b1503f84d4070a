<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.service_tickets.service" Title="Service Ticket" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="radLoad" runat="server" />
    <asp:HiddenField ID="TicketServiceNumberHiddenField" runat="server" />
    <asp:Table ID="TopMasterAccountLinks" runat="server" Visible="false">
        <asp:TableRow><asp:TableCell>
            <asp:HyperLink ID="Customer_HyperLink" runat="server" NavigateUrl="~/customers/_default.aspx" Text="Customer details" />
            <asp:HyperLink ID="Printable_HyperLink" runat="server" NavigateUrl="javascript:window.print()" Text="Printable version" />
        </asp:TableCell></asp:TableRow>
    </asp:Table>
    <asp:Table ID="CustomerTable" runat="server" CssClass="ticket">
        <asp:TableRow>
            <asp:TableCell ID="CustomerColumnHeader" runat="server" Font-Bold="true" Text="Customer" />
            <asp:TableCell ID="SiteColumnHEader" runat="server" Font-Bold="true" Text="Site" />
        </asp:TableRow>
        <asp:TableRow><asp:TableCell ID="CustomerNameField" runat="server" /><asp:TableCell ID="SiteNameField" runat="server" /></asp:TableRow>
        <asp:TableRow><asp:TableCell ID="CustomerAddress1Field" runat="server" /><asp:TableCell ID="SiteAddress1Field" runat="server" /></asp:TableRow>
        <asp:TableRow><asp:TableCell ID="CustomerAddress2Field" runat="server" /><asp:TableCell ID="SiteAddress2Field" runat="server" /></asp:TableRow>
        <asp:TableRow><asp:TableCell ID="CustomerAddress3Field" runat="server" /><asp:TableCell ID="SiteAddress3Field" runat="server" /></asp:TableRow>
        <asp:TableRow><asp:TableCell ID="MasterAccountField" runat="server" ColumnSpan="2">
            <asp:Label ID="MasterAccountLabel" runat="server" Text="Master account: " Visible="false" />
            <asp:Label ID="MasterAccountText" runat="server" Visible="false" />
        </asp:TableCell></asp:TableRow>
    </asp:Table>
    <h2>System</h2>
    <asp:Table ID="SystemTable" runat="server" CssClass="ticket">
        <asp:TableRow>
            <asp:TableCell ID="SystemCustomerNumberHeader" runat="server" Text="Account:" /><asp:TableCell ID="SystemCustomerNumberField" runat="server" />
            <asp:TableCell ID="SystemWarrentyHeader" runat="server" Text="Warranty:" /><asp:TableCell ID="SystemWarrantyField" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="SystemTypeCodeHeader" runat="server" Text="System type:" /><asp:TableCell ID="SystemTypeCodeField" runat="server" />
            <asp:TableCell ID="SystemExpiresHeader" runat="server" Text="Warranty expires:" /><asp:TableCell ID="SystemExpiresField" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="SystemPanelHeader" runat="server" Text="Panel:" /><asp:TableCell ID="SystemPanelField" runat="server" />
            <asp:TableCell ID="SystemServiceLevelHeader" runat="server" Text="Service level:" /><asp:TableCell ID="SystemServiceLevelField" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="SystemLocationHeader" runat="server" Text="Panel location:" /><asp:TableCell ID="SystemLocationField" runat="server" />
            <asp:TableCell ID="SystemNextInspectionHeader" runat="server" Text="Next inspection:" /><asp:TableCell ID="SystemNextInspectionField" runat="server" />
        </asp:TableRow>
    </asp:Table>
    <h2>Ticket</h2>
    <asp:Table ID="TicketTable" runat="server" CssClass="ticket">
        <asp:TableRow>
            <asp:TableCell ID="TicketNumberHeader" runat="server" Text="Ticket #:" /><asp:TableCell ID="TicketNumberField" runat="server" />
            <asp:TableCell ID="StatusHeader" runat="server" Text="Status:" /><asp:TableCell ID="StatusField" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="ProblemHeader" runat="server" Text="Problem:" /><asp:TableCell ID="ProblemField" runat="server" />
            <asp:TableCell ID="PriorityHeader" runat="server" Text="Priority:" /><asp:TableCell ID="PriorityField" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="ContactHeader" runat="server" Text="Contact:" /><asp:TableCell ID="ContactField" runat="server" />
            <asp:TableCell ID="PhoneHeader" runat="server" Text="Phone:" /><asp:TableCell ID="PhoneField" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="TechnicianHeader" runat="server" Text="Technician:" /><asp:TableCell ID="TechnicianField" runat="server" />
            <asp:TableCell ID="ScheduledForHeader" runat="server" Text="Scheduled for:" /><asp:TableCell ID="ScheduledForField" runat="server" />
        </asp:TableRow>
        <asp:TableRow ID="trDispatched" runat="server">
            <asp:TableCell ID="tcDispatchedLabel" runat="server" Text="Dispatched:" /><asp:TableCell ID="tcDispatchedText" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="CreatedOnHeader" runat="server" Text="Created on:" /><asp:TableCell ID="CreatedOnField" runat="server" />
            <asp:TableCell ID="CreatedByHeader" runat="server" Text="Created by:" /><asp:TableCell ID="CreatedByField" runat="server" />
        </asp:TableRow>
        <asp:TableRow>
            <asp:TableCell ID="ResolutionHeader" runat="server" Text="Resolution:" /><asp:TableCell ID="ResolutionField" runat="server" />
            <asp:TableCell ID="InvoiceNumberHeader" runat="server" Text="Invoice #:" /><asp:TableCell ID="InvoiceNumberField" runat="server" />
        </asp:TableRow>
        <asp:TableRow ID="UserDef3Row" runat="server">
            <asp:TableCell Visible="false" Text="Category:" />
            <asp:TableCell Visible="false">
                <asp:DropDownList ID="UserDef3DropDown" runat="server" DataTextField="Description" DataValueField="Id" onchange="ChangeUserDef3(this);" />
                <asp:HiddenField ID="UserDef3TicketId" runat="server" />
            </asp:TableCell>
        </asp:TableRow>
    </asp:Table>
    <asp:Table ID="PartsAndComments" runat="server" CssClass="ticket">
        <asp:TableRow>
            <asp:TableCell ID="tcAddComments" runat="server" VerticalAlign="Top">
                <asp:Table runat="server"><asp:TableRow>
                    <asp:TableHeaderCell ID="CustomerCommentField" runat="server"><asp:Label ID="CommentLabel" runat="server" Text="Add a comment:" /></asp:TableHeaderCell>
                </asp:TableRow></asp:Table>
                <asp:TextBox ID="CommentTextBox" runat="server" TextMode="MultiLine" Rows="4" Columns="50" /><br />
                <asp:Button ID="SubmitButton" runat="server" Text="Add Comment" OnCommand="SubmitButton_OnClick" />
                <asp:Label ID="lblCustCommentMsg" runat="server" CssClass="error" />
            </asp:TableCell>
            <asp:TableCell ID="tcShowComments" runat="server" VerticalAlign="Top">
                <div id="FieldCommentsDiv" runat="server">
                    <asp:Label ID="CommentsLabel" runat="server" Text="Comments:" /><br />
                    <asp:TextBox ID="FieldCommentsTextBox" runat="server" TextMode="MultiLine" Rows="10" Columns="60" />
                </div>
            </asp:TableCell>
        </asp:TableRow>
    </asp:Table>
    <h2><asp:Label ID="ServicePartsLabel" runat="server" Text="Parts" /></h2>
    <div id="HasPartsDiv" runat="server">
        <telerik:RadGrid ID="RadGridServiceParts" runat="server" AutoGenerateColumns="false">
            <Columns>
                <telerik:GridBoundColumn HeaderText="Part" DataField="Part_Code" />
                <telerik:GridBoundColumn HeaderText="Description" DataField="Part_Description" />
                <telerik:GridBoundColumn HeaderText="Quantity" DataField="Quantity" DataFormatString="{0:0.##}" />
                <telerik:GridBoundColumn HeaderText="Unit" DataField="Unit_Code" />
                <telerik:GridBoundColumn HeaderText="Location" DataField="Location" />
                <telerik:GridBoundColumn HeaderText="Technician" DataField="Tech_LN" />
            </Columns>
        </telerik:RadGrid>
    </div>
    <asp:Label ID="NoPartsText" runat="server" Text="No parts were used on this ticket." />
    <h2><asp:Label ID="lblDocumentLabel" runat="server" Text="Documents" /></h2>
    <asp:Panel ID="pnlDocButtons" runat="server">
        <a href="javascript:Show('ShowDocuments');">Show documents</a>
        <div id="ShowDocuments" style="display:none">
            <telerik:RadGrid ID="rgUploadedDocuments" runat="server" AutoGenerateColumns="false"
                OnNeedDataSource="rgUploadDocuments_OnNeedDataSource" OnItemCommand="rgUploadedDocuments_ItemCommand">
                <Columns>
                    <telerik:GridBoundColumn HeaderText="Uploaded" DataField="UploadDate" DataFormatString="{0:d}" />
                    <telerik:GridBoundColumn HeaderText="Description" DataField="UserDescription" />
                    <telerik:GridTemplateColumn HeaderText="">
                        <ItemTemplate><asp:LinkButton ID="lbView" runat="server" CommandName="View" CommandArgument='<%# Eval("Document_Id") %>' Text="Download" CausesValidation="false" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                </Columns>
            </telerik:RadGrid>
        </div>
    </asp:Panel>
    <asp:Panel ID="pnlDocUploadButton" runat="server">
        <a href="javascript:Show('UploadDocument');">Upload a document</a>
    </asp:Panel>
    <div id="UploadDocument" style="display:none">
        <telerik:RadAjaxPanel ID="UploadDocsAjaxPanel" runat="server" LoadingPanelID="radLoad">
            <asp:Label ID="lblUploadDocuments" runat="server" Text="Upload a document" Font-Bold="true" /><br />
            <asp:Label ID="lblFilesDocs" runat="server" Text="Description:" />
            <asp:TextBox ID="txtFileDes" runat="server" MaxLength="50" />
            <asp:FileUpload ID="fuDoc" runat="server" />
            <asp:Label ID="Label12" runat="server" Text=" " />
            <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="btnUpload_Click" CausesValidation="false" />
            <asp:Label ID="lblDocMsg" runat="server" CssClass="error" />
        </telerik:RadAjaxPanel>
    </div>
</asp:Content>
<asp:Content ContentPlaceHolderID="cphScripts" runat="server">
    <script type="text/javascript">
        function Show(id) { document.getElementById(id).style.display = 'block'; }
        // Saves the ticket's category (user-defined lookup 3) as soon as it is chosen.
        function ChangeUserDef3(list) {
            var ticketId = document.getElementById('<%= UserDef3TicketId.ClientID %>').value;
            var request = new XMLHttpRequest();
            request.open('POST', '<%= ResolveUrl("~/UserDef/ChangeUserDef3") %>');
            request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
            request.send('ticketId=' + encodeURIComponent(ticketId) + '&table3Id=' + encodeURIComponent(list.value));
        }
    </script>
</asp:Content>
