// Called by the code conditions of the audiences made from visitor groups: asks the site whether
// the visitor is in the group and returns its answer.
function executeCustomFunctionServer(visitorGroupId) {
    var request = new XMLHttpRequest();
    request.open("POST", "/OptimizelyIntegration/GetResultNumberOfVisitsCriteria", false);
    request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    request.send("visitorGroupId=" + encodeURIComponent(visitorGroupId));
    return request.status === 200 && JSON.parse(request.responseText) === true;
}
