<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.service_tickets._create" Title="New Service Ticket" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <h1>New Service Ticket</h1>
    <asp:UpdatePanel ID="upPnl" runat="server">
        <Triggers><asp:PostBackTrigger ControlID="btnSubmit" /></Triggers>
        <ContentTemplate>
            <asp:Label ID="lblMsg" runat="server" CssClass="error" />
            <asp:Table ID="CreateNewTicketTable" runat="server" CssClass="form">
                <asp:TableRow><asp:TableCell><asp:Label ID="Label1" runat="server" Text="Site / System:" /></asp:TableCell>
                    <asp:TableCell>
                        <asp:DropDownList ID="ddlSiteList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="PopulateSystemDropDownList_OnIndexChanged" />
                        <asp:DropDownList ID="ddlSystemList" runat="server" />
                        <asp:CompareValidator ID="cpvSiteList" runat="server" ControlToValidate="ddlSiteList" Operator="NotEqual" ValueToCompare="--Select Site--" ErrorMessage="Please select a site." CssClass="error" Display="Dynamic" />
                        <asp:CompareValidator ID="cpvSystemList" runat="server" ControlToValidate="ddlSystemList" Operator="NotEqual" ValueToCompare="--Select System--" ErrorMessage="Please select a system." CssClass="error" Display="Dynamic" />
                    </asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="Label2" runat="server" Text="Requested by:" /></asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="txtRequestedBy" runat="server" MaxLength="50" /></asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="Label3" runat="server" Text="Phone number:" /></asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="txtPhoneNumber" runat="server" MaxLength="20" />
                        <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="txtPhoneNumber" ValidationExpression="[\d\s().\-]{6,20}" ErrorMessage="Please enter a valid phone number." CssClass="error" Display="Dynamic" />
                    </asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="Label5" runat="server" Text="Problem:" /></asp:TableCell>
                    <asp:TableCell><asp:DropDownList ID="ddlProblemDropDownList" runat="server" />
                        <asp:CompareValidator ID="ProblemDropDownList_Compare" runat="server" ControlToValidate="ddlProblemDropDownList" Operator="NotEqual" ValueToCompare="--Problem Code--" ErrorMessage="Please select a problem." CssClass="error" Display="Dynamic" />
                    </asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="Label6" runat="server" Text="Priority:" /></asp:TableCell>
                    <asp:TableCell><asp:DropDownList ID="ddlPriorityDropDownList" runat="server">
                        <asp:ListItem Value="N" Text="Normal" />
                        <asp:ListItem Value="H" Text="High" />
                    </asp:DropDownList></asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="lblComments" runat="server" Text="Comments:" /></asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="txtComments" runat="server" TextMode="MultiLine" Rows="3" Columns="60" />
                        <asp:RequiredFieldValidator ID="rfvComments" runat="server" ControlToValidate="txtComments" ErrorMessage="Please enter a comment." CssClass="error" Display="Dynamic" />
                    </asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="lblNote1" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="txtNote1" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="lblNote2" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="txtNote2" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="lblNote3" runat="server" /></asp:TableCell>
                    <asp:TableCell><asp:TextBox ID="txtNote3" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell ColumnSpan="2"><asp:Label ID="Label15" runat="server" Text="Attachments (pictures are sent with the request):" /></asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="Label13" runat="server" Text="File 1:" /></asp:TableCell>
                    <asp:TableCell><asp:FileUpload ID="fuAttachmentFile1" runat="server" /> <asp:Label ID="Label8" runat="server" Text=" " />
                        <asp:Label ID="Label4" runat="server" Text="Description:" /> <asp:TextBox ID="txtAttachmentDescription1" runat="server" MaxLength="50" />
                        <asp:RequiredFieldValidator ID="rfvAttachmentDescription1" runat="server" ControlToValidate="txtAttachmentDescription1" Enabled="false" ErrorMessage="Please describe the file." CssClass="error" Display="Dynamic" />
                    </asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="Label16" runat="server" Text="File 2:" /></asp:TableCell>
                    <asp:TableCell><asp:FileUpload ID="fuAttachmentFile2" runat="server" /> <asp:Label ID="Label10" runat="server" Text=" " />
                        <asp:Label ID="Label9" runat="server" Text="Description:" /> <asp:TextBox ID="txtAttachmentDescription2" runat="server" MaxLength="50" />
                        <asp:RequiredFieldValidator ID="rfvAttachmentDescription2" runat="server" ControlToValidate="txtAttachmentDescription2" Enabled="false" ErrorMessage="Please describe the file." CssClass="error" Display="Dynamic" />
                    </asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell><asp:Label ID="Label17" runat="server" Text="File 3:" /></asp:TableCell>
                    <asp:TableCell><asp:FileUpload ID="fuAttachmentFile3" runat="server" /> <asp:Label ID="Label12" runat="server" Text=" " />
                        <asp:Label ID="Label11" runat="server" Text="Description:" /> <asp:TextBox ID="txtAttachmentDescription3" runat="server" MaxLength="50" />
                        <asp:RequiredFieldValidator ID="rfvAttachmentDescription3" runat="server" ControlToValidate="txtAttachmentDescription3" Enabled="false" ErrorMessage="Please describe the file." CssClass="error" Display="Dynamic" />
                    </asp:TableCell></asp:TableRow>
                <asp:TableRow><asp:TableCell /><asp:TableCell><asp:Button ID="btnSubmit" runat="server" Text="Submit" OnCommand="btnSubmit_Click" /></asp:TableCell></asp:TableRow>
            </asp:Table>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
