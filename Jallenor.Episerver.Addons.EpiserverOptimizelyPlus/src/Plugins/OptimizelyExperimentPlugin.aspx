<%@ Page Language="C#" AutoEventWireup="true" Inherits="Jallenor.Episerver.Addons.EpiserverOptimizelyPlus.Plugins.OptimizelyExperimentPlugin" %>
<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <title>Episerver Optimizely Plus</title>
    <script src="/Static/Optimizely/js/optimizely.js"></script>
</head>
<body>
    <div id="GeneralTable" runat="server">
        <p id="optimizely-error"></p>
        <p id="done"></p>
        <asp:Panel ID="tabView" runat="server">
            <button type="button" onclick="showTab('Panel2')">Create experiment</button>
            <button type="button" onclick="showTab('publishWinner')">Publish winner</button>
            <button type="button" onclick="showTab('sce')">Custom event</button>
        </asp:Panel>
        <asp:Panel ID="Panel2" runat="server">
            <div id="Div1" runat="server">
                <p><label for="create-project">Project</label> <select id="create-project"></select></p>
                <p><label for="block">Block</label> <select id="block"></select></p>
                <p><label for="experiment-name">Name</label> <input id="experiment-name" type="text" /></p>
                <button type="button" onclick="saveExperiment()">Create experiment</button>
            </div>
        </asp:Panel>
        <asp:Panel ID="publishWinner" runat="server" style="display: none">
            <div id="Div2" runat="server">
                <p><label for="winner-project">Project</label> <select id="winner-project" onchange="loadExperiments()"></select></p>
                <p><label for="experiment">Experiment</label> <select id="experiment" onchange="loadVariations()"></select></p>
                <p><label for="variation">Variation</label> <select id="variation"></select></p>
                <button type="button" onclick="setWinner()">Publish winner</button>
            </div>
        </asp:Panel>
        <asp:Panel ID="sce" runat="server" style="display: none">
            <div id="Div3" runat="server">
                <p><label for="code">Custom event snippet for this page</label></p>
                <textarea id="code" rows="6" cols="60"></textarea>
                <p><button type="button" onclick="saveCustomEvent()">Save snippet</button></p>
            </div>
        </asp:Panel>
    </div>
    <script>
        var pageId = new URLSearchParams(location.search).get("id");
        var panels = { Panel2: "<%= Panel2.ClientID %>", publishWinner: "<%= publishWinner.ClientID %>", sce: "<%= sce.ClientID %>" };

        function value(id) {
            return document.getElementById(id).value;
        }

        function done(text) {
            document.getElementById("done").textContent = text;
        }

        function showTab(name) {
            Object.keys(panels).forEach(function (key) {
                document.getElementById(panels[key]).style.display = key === name ? "" : "none";
            });
        }

        function saveExperiment() {
            optimizelyCall("/OptimizelyIntegration/SaveExperiment", { projectId: value("create-project"), pageReferenceId: pageId, blockReferenceId: value("block"), experimentName: value("experiment-name") }, true, function (result) {
                done("Experiment " + result.ExperimentId + " was created.");
            });
        }

        function loadExperiments() {
            optimizelyCall("/OptimizelyIntegration/GetExperimentsProject", { projectId: value("winner-project") }, false, function (experiments) {
                optimizelyOptions(document.getElementById("experiment"), experiments, "ExperimentId", "ExperimentName");
                loadVariations();
            });
        }

        function loadVariations() {
            if (!value("experiment")) {
                return;
            }
            optimizelyCall("/OptimizelyIntegration/GetInformationExperiment", { experimentId: value("experiment") }, false, function (experiment) {
                optimizelyOptions(document.getElementById("variation"), experiment.Variations || [], "VariationId", "VariationName");
            });
        }

        function setWinner() {
            optimizelyCall("/OptimizelyIntegration/SetWinner", { projectId: value("winner-project"), experimentId: value("experiment"), variationId: value("variation") }, true, function () {
                done("The winner was published.");
            });
        }

        function saveCustomEvent() {
            optimizelyCall("/OptimizelyIntegration/SaveSetupCustomEvent", { pageReferenceId: pageId, code: value("code") }, true, function () {
                done("The snippet was saved.");
            });
        }

        optimizelyCall("/OptimizelyIntegration/GetListAllProjects", {}, false, function (projects) {
            optimizelyOptions(document.getElementById("create-project"), projects, "ProjectId", "ProjectName");
            optimizelyOptions(document.getElementById("winner-project"), projects, "ProjectId", "ProjectName");
            loadExperiments();
        });
        optimizelyCall("/OptimizelyIntegration/GetBlockListByPage", { pageReferenceId: pageId }, false, function (blocks) {
            optimizelyOptions(document.getElementById("block"), blocks, "Id", "Name");
        });
    </script>
</body>
</html>
