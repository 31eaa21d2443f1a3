/* Page driver for browsers embedded in .NET apps (stand-in). It reads the args that the hook set,
   loads the request handlers they carry and installs the driver's global for this hook type and
   version. */
(function () {
    var prefix = 'g_uipath_embedded_args_';
    var argsKey = Object.keys(window).filter(function (key) { return key.indexOf(prefix) === 0; })[0];
    if (!argsKey) {
        return;
    }
    var args = window[argsKey];
    (0, eval)(args.scriptPagePrelude);
    var handlers = window.uipath_page_world;

    window['g_uipath_embedded_' + args.hookType + '_' + argsKey.substring(prefix.length)] = {
        ProcessRequest_JsonResponse: function (request, requestIdx) {
            var handler = handlers[request.id];
            var response;
            try {
                response = handler ? handler(request) : { retCode: 1, error: 'unknown request id ' + request.id };
            } catch (e) {
                response = { retCode: 1, error: String(e.message || e) };
            }
            return JSON.stringify(response);
        }
    };
})();
