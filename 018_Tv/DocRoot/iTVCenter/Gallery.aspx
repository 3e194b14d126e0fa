<%@ Page Language="C#" MasterPageFile="~/SiteCommon.master" Inherits="iTVCenter.Gallery" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<p><%# Localize("Gallery.Title") %></p>
</asp:Content>
