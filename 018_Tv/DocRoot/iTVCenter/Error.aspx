<%@ Page Language="C#" MasterPageFile="~/SiteCommon.master" Inherits="iTVCenter.Error" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<h1><asp:Literal ID="ErrorHeadlineLiteral" runat="server" Text='<%# Localize("Error.Title") %>' /></h1>
<p><asp:Literal ID="ErrorMessageLiteral" runat="server" Text='<%# ErrorMessage %>' /></p>
<p><asp:Literal ID="ErrorHintLiteral" runat="server" Text='<%# ErrorHint %>' /></p>
</asp:Content>
