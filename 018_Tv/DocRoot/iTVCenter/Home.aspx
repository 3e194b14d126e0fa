<%@ Page Language="C#" MasterPageFile="~/SiteCommon.master" Inherits="iTVCenter.Home" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<a href="Settings.aspx"><asp:Image ID="ImageSettings" runat="server" ImageUrl="~/App_Themes/Default/Settings.png" /></a>
<p><a href="LiveTV.aspx"><asp:Literal ID="Literal1" runat="server" Text='<%# Localize("LiveTV.Title") %>' /></a></p>
<p><a href="Gallery.aspx"><asp:Literal ID="Literal2" runat="server" Text='<%# Localize("Gallery.Title") %>' /></a></p>
</asp:Content>
