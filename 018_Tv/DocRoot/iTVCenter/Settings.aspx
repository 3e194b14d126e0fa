<%@ Page Language="C#" MasterPageFile="~/SiteCommon.master" Inherits="iTVCenter.Settings" %>
<%@ Register TagPrefix="itv" TagName="Header" Src="~/Header.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<itv:Header ID="MyHeader" runat="server" Title="Settings" ShowSettingsButton="false" />
<asp:DropDownList ID="DropDownListLanguage" runat="server" DataSource='<%# Languages %>' DataTextField="DisplayName" DataValueField="Id" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListChannelList" runat="server" DataSource='<%# ChannelLists %>' DataTextField="DisplayName" DataValueField="Id" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListAspectRatio" runat="server" DataSource='<%# AspectRatios %>' DataTextField="DisplayName" DataValueField="Id" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListProfileLocal" runat="server" DataSource='<%# Profiles %>' DataTextField="DisplayName" DataValueField="Id" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListProfileInternet" runat="server" DataSource='<%# Profiles %>' DataTextField="DisplayName" DataValueField="Id" AutoPostBack="true" />
<p class="Version"><asp:Literal ID="Literal1" runat="server" Text='<%# VersionText %>' /></p>
</asp:Content>
