<%@ Page Language="C#" MasterPageFile="~/SiteCommon.master" Inherits="iTVCenter.Login" %>
<%@ Register TagPrefix="itv" TagName="Header" Src="~/Header.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<itv:Header ID="MyHeader" runat="server" Title="Login" ShowBackButton="false" ShowSettingsButton="false" />
<p><asp:Literal ID="TextDescription" runat="server" Text='<%# Localize("Login.Description") %>' /></p>
<input type="password" name="inputpin" maxlength="4" />
<div id="invalidpin" runat="server" class="Error"><asp:Literal ID="Literal1" runat="server" Text='<%# Localize("Login.InvalidPin") %>' /></div>
<input type="submit" value="OK" />
</asp:Content>
