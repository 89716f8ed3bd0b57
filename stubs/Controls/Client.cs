// Stand-in for DevExpress ASP.NET controls (shared client side), used so that the pages run
// without the vendor's libraries. Each combo box, button, radio list and grid gets a client object
// window[ClientInstanceName or ClientID]; callbacks are plain postbacks (see SIClient.Lib).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
    }

    public delegate void CallbackEventHandlerBase(object source, CallbackEventArgsBase e);

    /// <summary>Client event handlers: a function expression or the name of a function, called as f(s, e).</summary>
    public class ClientSideEvents
    {
        public string EndCallback { get; set; }
        public string SelectedIndexChanged { get; set; }
        public string Click { get; set; }

        internal Dictionary<string, object> Map()
        {
            var d = new Dictionary<string, object>();
            foreach (var p in GetType().GetProperties())
            {
                var v = p.GetValue(this, null) as string;
                if (!string.IsNullOrEmpty(v)) d[p.Name] = v;
            }
            return d;
        }
    }

    internal static class SIClient
    {
        // Postback arguments: "CB|arg" raises Callback / CustomCallback; the grid also takes
        // STARTEDIT|i, UPDATEEDIT, CANCELEDIT, DELETEROW|i and REFRESH (a plain postback).
        const string Lib = @"var SI=window.SI||(window.SI=(function(){
function C(id,uid){this.id=id;this.uid=uid;}
var P=C.prototype;
P.GetMainElement=function(){return document.getElementById(this.id);};
P.pb=function(a){__doPostBack(this.uid,a);};
P.PerformCallback=function(a){this.pb('CB|'+(a==null?'':a));};
P.GetValue=function(){var e=this.GetMainElement(),o=e?e.options||e.getElementsByTagName('input'):[];for(var i=0;i<o.length;i++)if((o[i].selected||o[i].checked)&&!o[i].getAttribute('data-b'))return o[i].value;return null;};
P.Refresh=function(){this.pb('REFRESH');};
P.IsEditing=function(){return this.editIndex>=0;};
return{
init:function(n,id,uid,p,ev,cb){var o=new C(id,uid),e,x;for(x in p)o[x]=p[x];o.ev=ev;window[n]=o;e=o.GetMainElement();
if(e&&ev.SelectedIndexChanged)e.addEventListener('change',function(){SI.fire(o,'SelectedIndexChanged',{});},false);
if(cb)window.addEventListener('load',function(){SI.fire(o,'EndCallback',{});},false);return o;},
fire:function(o,x,e){if(typeof o=='string')o=window[o];var h=o&&o.ev[x];if(typeof h=='string')h=o.ev[x]=eval('('+h+')');if(h)h(o,e);return e;}};})());";

        internal static string Name(Control c, string clientInstanceName)
        {
            return string.IsNullOrEmpty(clientInstanceName) ? c.ClientID : clientInstanceName;
        }

        /// <summary>Called from OnPreRender: the library and __doPostBack must be on the page.</summary>
        internal static void Prepare(Control c)
        {
            if (c.Page == null) return;
            c.Page.ClientScript.RegisterClientScriptBlock(typeof(SIClient), "si", Lib, true);
            c.Page.ClientScript.GetPostBackEventReference(c, "");
        }

        /// <summary>Writes the script that creates the client object, right after the control's HTML.</summary>
        internal static void Write(HtmlTextWriter w, Control c, string cin, IDictionary props,
            ClientSideEvents ev, bool callback)
        {
            w.Write("<script type=\"text/javascript\">SI.init(" + Js(Name(c, cin)) + "," + Js(c.ClientID) + ","
                + Js(c.UniqueID) + "," + Js(props ?? new Hashtable()) + ","
                + Js(ev.Map()) + "," + (callback ? "true" : "false") + ");</script>");
        }

        internal static string Js(object v)
        {
            if (v == null) return "null";
            var tc = Type.GetTypeCode(v.GetType());
            if (tc >= TypeCode.SByte && tc <= TypeCode.Decimal) return Convert.ToString(v, CultureInfo.InvariantCulture);
            var sb = new StringBuilder();
            var d = v as IDictionary;
            if (d != null)
            {
                foreach (DictionaryEntry x in d)
                    sb.Append(sb.Length == 0 ? "{" : ",").Append(Js(Convert.ToString(x.Key))).Append(':').Append(Js(x.Value));
                return sb.Length == 0 ? "{}" : sb.Append('}').ToString();
            }
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(v), true).Replace("</", "<\\/");
        }
    }
}
