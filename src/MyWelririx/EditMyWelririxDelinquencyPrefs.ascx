<%@ Control Language="c#" AutoEventWireup="false" Inherits="Welririx.MyWelririx.EditMyWelririxDelinquencyPrefs" %>
<%@ Register TagPrefix="welririx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx.Framework" %>
<table>
  <tr><td>Title</td><td><welririx:EditBox id="eb_DashboardTitle" runat="server" /></td></tr>
  <tr><td>Refresh (minutes)</td><td><welririx:EditBox id="eb_DashboardRefresh" runat="server" /></td></tr>
  <tr><td><welririx:Label id="BkColorLabel" runat="server" Text="Background" /></td><td><welririx:ColorSelector id="BkColor" runat="server" /></td></tr>
  <tr><td>View</td><td><welririx:DropDownBox id="ddbViewSetting" runat="server">
    <asp:ListItem Value="Assigned">Assigned to me</asp:ListItem>
    <asp:ListItem Value="Supervisor">I supervise</asp:ListItem>
    <asp:ListItem Value="Responsible">I am responsible</asp:ListItem>
  </welririx:DropDownBox></td></tr>
  <tr><td>Scheme</td><td><welririx:EditBox id="ebScheme" runat="server" /></td></tr>
  <tr><td>Milestone</td><td><welririx:EditBox id="ebMilestone" runat="server" /></td></tr>
  <tr><td>Class</td><td><welririx:EditBox id="ebClass" runat="server" /></td></tr>
  <tr><td>Cycle</td><td><welririx:EditBox id="ebCycle" runat="server" /></td></tr>
  <tr><td>Balance from</td><td><welririx:EditBox id="ebBalanceFrom" runat="server" /></td></tr>
  <tr><td>Balance to</td><td><welririx:EditBox id="ebBalanceTo" runat="server" /></td></tr>
</table>
