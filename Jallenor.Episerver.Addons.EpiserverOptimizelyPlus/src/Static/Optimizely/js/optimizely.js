// Calls the add-on's actions for its screens. An answer with Success false is shown in the page's
// element "optimizely-error": for a licence error its Description and a link to UpsellLink whose
// text is Comments, else its ErrorMessage.
function optimizelyCall(action, params, post, done) {
    var query = Object.keys(params).filter(function (key) {
        return params[key] !== null && params[key] !== undefined && params[key] !== "";
    }).map(function (key) {
        return encodeURIComponent(key) + "=" + encodeURIComponent(params[key]);
    }).join("&");
    var request = new XMLHttpRequest();
    request.open(post ? "POST" : "GET", action + (!post && query ? "?" + query : ""));
    request.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
    request.onload = function () {
        var data;
        try {
            data = JSON.parse(request.responseText);
        } catch (e) {
            data = { Success: false, ErrorMessage: "The request failed (" + request.status + ")." };
        }
        if (data !== null && data.Success === false) {
            optimizelyError(data);
        } else {
            optimizelyError(null);
            done(data);
        }
    };
    request.send(post ? query : null);
}

function optimizelyError(data) {
    var element = document.getElementById("optimizely-error");
    element.textContent = "";
    if (data && data.IsLicenseError) {
        element.appendChild(document.createTextNode(data.Description + " "));
        var link = document.createElement("a");
        link.href = data.UpsellLink;
        link.textContent = data.Comments;
        element.appendChild(link);
    } else if (data) {
        element.textContent = data.ErrorMessage;
    }
}

// Fills a select with one option per item.
function optimizelyOptions(select, items, valueKey, textKey) {
    select.innerHTML = "";
    items.forEach(function (item) {
        var option = document.createElement("option");
        option.value = item[valueKey];
        option.textContent = item[textKey];
        select.appendChild(option);
    });
}

// Writes a table with a header row and one row per item; a cell is text or an element.
function optimizelyTable(container, headers, items, cells) {
    var table = document.createElement("table");
    [headers].concat(items.map(cells)).forEach(function (row, index) {
        var tr = table.insertRow();
        row.forEach(function (value) {
            var cell = document.createElement(index === 0 ? "th" : "td");
            cell.appendChild(value instanceof Node ? value : document.createTextNode(value === null || value === undefined ? "" : value));
            tr.appendChild(cell);
        });
    });
    container.appendChild(table);
}

function optimizelyButton(text, onclick) {
    var button = document.createElement("button");
    button.type = "button";
    button.textContent = text;
    button.onclick = onclick;
    return button;
}
