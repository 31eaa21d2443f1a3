// Runtime helpers of the page driver (stand-in), shared by its scripts.
window.uipath_runtime = window.uipath_runtime || {
    // The element id that a request's customId names, '' for the tab itself.
    elementIdOf: function (request) {
        try {
            return (request.customId && JSON.parse(request.customId).elementId) || '';
        } catch (e) {
            return '';
        }
    },
    // title, url and readyState of the document; other names are attributes of its root element.
    documentAttribute: function (name) {
        var known = { title: document.title, url: document.URL, readystate: document.readyState };
        var key = String(name).toLowerCase();
        return known.hasOwnProperty(key) ? known[key] : document.documentElement.getAttribute(name);
    },
    // '*' in the pattern stands for any run of characters.
    matchesPattern: function (actual, pattern) {
        if (actual === null || actual === undefined) {
            return false;
        }
        var parts = String(pattern).split('*').map(function (part) {
            return part.replace(/[.+?^${}()|[\]\\]/g, '\\$&');
        });
        return new RegExp('^' + parts.join('.*') + '$').test(String(actual));
    },
    // Elements whose only interface is HTMLElement (b, em, section…) are bound by the script engine
    // without working Element and HTMLElement methods, so these two call them through the prototypes.
    // An attribute of any element.
    attributeOf: function (element, name) {
        return Element.prototype.getAttribute.call(element, name);
    },
    // Moves focus to any element, where it takes focus.
    focusOn: function (element) {
        HTMLElement.prototype.focus.call(element);
    },
    // The element's box from its inline left/top/width/height, in pixels.
    inlineBox: function (element) {
        var style = this.attributeOf(element, 'style') || '';
        function px(name) {
            var match = new RegExp('(^|;)\\s*' + name + '\\s*:\\s*(-?[\\d.]+)px').exec(style);
            return match ? parseFloat(match[2]) : 0;
        }
        return { left: px('left'), top: px('top'), width: px('width'), height: px('height') };
    }
};
