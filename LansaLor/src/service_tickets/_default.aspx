<%@ Page Language="C#" MasterPageFile="~/inner.master" Inherits="LansaLor.service_tickets._default" Title="Service Tickets" %>
<asp:Content ContentPlaceHolderID="cphContent" runat="server">
    <asp:SqlDataSource ID="SqlDataSource1" runat="server" />
    <asp:Panel ID="OpenPanel" runat="server">
        <h1>Open Service Tickets</h1>
        <a href="_default.aspx?HIST=y">Show ticket history</a>
        <telerik:RadGrid ID="RadGridOpenServiceTickets" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
            <MasterTableView NoMasterRecordsText="No open service tickets.">
                <Columns>
                    <telerik:GridHyperLinkColumn HeaderText="Ticket" DataTextField="TicketNumber" DataNavigateUrlFields="TicketNumber" DataNavigateUrlFormatString="service.aspx?ticket={0}" />
                    <telerik:GridBoundColumn HeaderText="Created" DataField="CreatedOn" DataFormatString="{0:d}" />
                    <telerik:GridTemplateColumn HeaderText="Status"><ItemTemplate><%# TicketStatusText((string)Eval("TicketStatus")) %></ItemTemplate></telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn HeaderText="Site" DataField="SiteName" />
                    <telerik:GridBoundColumn HeaderText="System" DataField="AlarmAccount" />
                    <telerik:GridBoundColumn HeaderText="Problem" DataField="ProblemCode" />
                    <telerik:GridBoundColumn HeaderText="Comments" DataField="CustomerComments" />
                    <telerik:GridBoundColumn HeaderText="Scheduled" DataField="ScheduledTime" DataFormatString="{0:g}" />
                    <telerik:GridBoundColumn HeaderText="Last note" DataField="LastNoteText" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
    </asp:Panel>
    <asp:Panel ID="ClosedPanel" runat="server">
        <h1>Service Ticket History</h1>
        <a href="_default.aspx">Show open tickets</a>
        <telerik:RadGrid ID="RadGridClosedServiceTickets" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
            <MasterTableView NoMasterRecordsText="No closed service tickets.">
                <Columns>
                    <telerik:GridHyperLinkColumn HeaderText="Ticket" DataTextField="TicketNumber" DataNavigateUrlFields="TicketNumber" DataNavigateUrlFormatString="service.aspx?ticket={0}" />
                    <telerik:GridBoundColumn HeaderText="Created" DataField="CreatedOn" DataFormatString="{0:d}" />
                    <telerik:GridBoundColumn HeaderText="Closed" DataField="ClosedDate" DataFormatString="{0:d}" />
                    <telerik:GridTemplateColumn HeaderText="Status"><ItemTemplate><%# TicketStatusText((string)Eval("TicketStatus")) %></ItemTemplate></telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn HeaderText="Site" DataField="SiteName" />
                    <telerik:GridBoundColumn HeaderText="System" DataField="AlarmAccount" />
                    <telerik:GridBoundColumn HeaderText="Problem" DataField="ProblemCode" />
                    <telerik:GridBoundColumn HeaderText="Resolution" DataField="ResolutionCode" />
                    <telerik:GridBoundColumn HeaderText="Technician" DataField="EmpFullName" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
    </asp:Panel>
    <asp:Panel ID="QueuePanel" runat="server" Visible="false">
        <h1>Service Ticket Queue</h1>
        <telerik:RadGrid ID="RadGridServiceTicketQue" runat="server" DataSourceID="SqlDataSource1" AutoGenerateColumns="false">
            <MasterTableView NoMasterRecordsText="No open service tickets.">
                <Columns>
                    <telerik:GridHyperLinkColumn HeaderText="Ticket" DataTextField="TicketNumber" DataNavigateUrlFields="TicketNumber" DataNavigateUrlFormatString="service.aspx?ticket={0}" />
                    <telerik:GridBoundColumn HeaderText="Created" DataField="CreatedOn" DataFormatString="{0:d}" />
                    <telerik:GridTemplateColumn HeaderText="Status"><ItemTemplate><%# TicketStatusText((string)Eval("TicketStatus")) %></ItemTemplate></telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn HeaderText="Site" DataField="SiteName" />
                    <telerik:GridBoundColumn HeaderText="City" DataField="SiteCity" />
                    <telerik:GridBoundColumn HeaderText="System" DataField="AlarmAccount" />
                    <telerik:GridBoundColumn HeaderText="Problem" DataField="ProblemCode" />
                    <telerik:GridBoundColumn HeaderText="Requested by" DataField="RequestedBy" />
                </Columns>
            </MasterTableView>
        </telerik:RadGrid>
    </asp:Panel>
</asp:Content>
