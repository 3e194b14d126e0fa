<%@ Control Language="C#" Inherits="iTVCenter.Header" %>
<div class="Header">
<asp:Button ID="ButtonBack" runat="server" CssClass="BackButton" Text='<%# BackTitle %>' OnClick="OnBackClicked" />
<span class="HeaderText"><asp:Literal ID="Literal1" runat="server" Text='<%# Localize(Title + ".Title") %>' /></span>
<a href="Settings.aspx"><asp:Image ID="ImageSettings" runat="server" CssClass="SettingsButton" ImageUrl="~/App_Themes/Default/Settings.png" /></a>
</div>
