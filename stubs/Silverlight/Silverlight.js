// Stand-in for Silverlight.js: only Silverlight.isInstalled, which the editor page calls.
var Silverlight = {
    isInstalled: function (version) {
        try {
            return new ActiveXObject("AgControl.AgControl").IsVersionSupported(version);
        } catch (e) {
        }
        var plugin = navigator.plugins && navigator.plugins["Silverlight Plug-In"];
        if (!plugin) {
            return false;
        }
        var has = plugin.description.split("."), wanted = version.split(".");
        for (var i = 0; i < wanted.length; i++) {
            var a = parseInt(has[i] || "0", 10), b = parseInt(wanted[i], 10);
            if (a !== b) {
                return a > b;
            }
        }
        return true;
    }
};
