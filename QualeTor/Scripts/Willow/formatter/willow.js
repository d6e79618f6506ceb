// Willow's formatter functions, called by SessionControl.MakeSessionPretty. They run on js-beautify
// (beautify.js, beautify-css.js, beautify-html.js), which ScriptEngine loads before this file.
function BeautifyJS(source) {
    return js_beautify(source, { indent_size: 4 });
}

function BeautifyCSS(source) {
    return css_beautify(source, { indent_size: 4 });
}

function BeautifyHTML(source) {
    return html_beautify(source, { indent_size: 4 });
}
