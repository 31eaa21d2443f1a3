/* Request handlers of the page driver (stand-in), keyed by request id: each answers from the
   request and the page's DOM. */
(function () {
    var rt = window.uipath_runtime;

    function elementOf(request) {
        var id = rt.elementIdOf(request);
        var element = id ? document.getElementById(id) : null;
        if (!element) {
            throw new Error('no element with id "' + id + '"');
        }
        return element;
    }

    window.uipath_page_world = {
        // GetHtmlAttribute
        10: function (request) {
            return { value: rt.elementIdOf(request) ? rt.attributeOf(elementOf(request), request.attrName) : rt.documentAttribute(request.attrName) };
        },
        // GetHtmlRectangle: the element's box, placed on screen by the position data in the request.
        11: function (request) {
            var box = rt.inlineBox(elementOf(request));
            var left = (request.originX || 0) + (request.offsetX || 0) + box.left;
            var top = (request.originY || 0) + (request.offsetY || 0) + box.top;
            return { left: left, top: top, right: left + box.width, bottom: top + box.height, isVisible: 1, retCode: 0 };
        },
        // SetFocusedHtmlElement
        12: function (request) {
            var element = elementOf(request);
            rt.focusOn(element);
            return { retCode: document.activeElement === element ? 0 : 1 };
        },
        // InjectAndRunJs
        15: function (request) {
            var value = (0, eval)(request.javascriptCode);
            return { retCode: 0, result: value === undefined || value === null ? null : String(value) };
        },
        // BrowserMatchesWithAttributes: title and url as the hook read them, other names from the document.
        20: function (request) {
            var names = Object.keys(request.attrMap || {});
            var isMatch = names.every(function (name) {
                var actual = name === 'title' ? request.title : name === 'url' ? request.url : rt.documentAttribute(name);
                return rt.matchesPattern(actual, request.attrMap[name].value);
            });
            var score = { sum: names.length, count: names.length, min: 1, max: 1, average: 1 };
            return { isMatch: isMatch, matchingScore: isMatch ? score : null };
        }
    };
})();
