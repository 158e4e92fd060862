<%@ Page Title="Dashboard" Language="C#" MasterPageFile="~/Site.Master" Inherits="SiteMonitor.Dashboard" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Dashboard</h2>
    <p id="counts">Loading...</p>
    <p id="lastCheck"></p>
    <h3>Failing</h3>
    <table id="failing"></table>
    <h3>Slowest responses (ms)</h3>
    <table id="slowest"></table>
    <h3>Response times</h3>
    <select id="selectHosts" onchange="showHost(this.value)"><option value="">(choose a report)</option><asp:Literal ID="selectHostsLiteral" runat="server" /></select>
    <table id="responses"></table>
    <script>
        function get(option, done) {
            var x = new XMLHttpRequest();
            x.onload = function () { done(JSON.parse(x.responseText)); };
            x.open("GET", "JSONdata.aspx?Option=" + option);
            x.send();
        }
        function cell(text) { var td = document.createElement("td"); td.textContent = text; return td; }
        function fill(id, rows) {
            var t = document.getElementById(id); t.innerHTML = "";
            rows.forEach(function (r) { var tr = document.createElement("tr"); r.forEach(function (c) { tr.appendChild(cell(c)); }); t.appendChild(tr); });
        }
        function showHost(host) {
            if (host) get("GetResponseData&Host=" + encodeURIComponent(host), function (d) {
                fill("responses", typeof d === "string" ? [[d]] : d.map(function (p) { return [p.DT, p.TimeTaken]; }));
            });
        }
        get("GetChartData", function (d) {
            document.getElementById("counts").textContent = "OK " + d[0].Ok + ", Failed " + d[0].Failed + ", No match " + d[0].NoMatch + ", Timeout " + d[0].Timeout + ", Not checked " + d[0].None;
            fill("slowest", d[1].map(function (r) { return [r.Name, r.Resp]; }));
            fill("failing", d[2].map(function (f) { return [f.Name, f.Failed ? "Failed" : "No match", "last check " + f.LastCheck, "last OK " + f.LastOK]; }));
            document.getElementById("lastCheck").textContent = "Last check: " + d[3];
        });
    </script>
</asp:Content>
