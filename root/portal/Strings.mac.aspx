<%@ Page Language="C#" Inherits="WelreTor.strings_mac" ContentType="text/javascript" EnableViewState="false" %>
var GladStrings = {
    signIn: "<%= GetLocalResourceObject("SignIn") %>",
    signOut: "<%= GetLocalResourceObject("SignOut") %>",
    upload: "<%= GetLocalResourceObject("Upload") %>",
    download: "<%= GetLocalResourceObject("Download") %>",
    share: "<%= GetLocalResourceObject("Share") %>",
    productName: "<%= GetProductName() %>"
};
