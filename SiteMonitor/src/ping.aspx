<%@ Page Language="C#" %>OK
