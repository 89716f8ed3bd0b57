// Client functions that the pages of the management folder share.
function SignOff() { window.top.location.href = '../Default.aspx'; }
function height() { if (window.frameElement) window.frameElement.style.height = document.body.scrollHeight + 'px'; }
function Page_Load() { height(); }
function PageLoad() { height(); }
