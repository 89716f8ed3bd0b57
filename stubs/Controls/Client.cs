// Stand-in for DevExpress ASP.NET controls (shared client side), used so that the pages run
// without the vendor's libraries. Each control gets a client object window[ClientInstanceName or
// ClientID]; callbacks are plain postbacks (see SIClient.Lib).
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
        public string Init { get; set; }
        public string EndCallback { get; set; }
        public string SelectedIndexChanged { get; set; }
        public string ValueChanged { get; set; }
        public string TextChanged { get; set; }
        public string Click { get; set; }
        public string GotFocus { get; set; }
        public string LostFocus { get; set; }
        public string KeyUp { get; set; }
        public string KeyDown { get; set; }
        public string KeyPress { get; set; }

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
        // STARTEDIT|i, UPDATEEDIT, CANCELEDIT, DELETEROW|i, REFRESH.
        const string Lib = @"var SI=window.SI||(window.SI=(function(){
var M=['Jan','Feb','Mar','Apr','May','Jun','Jul','Aug','Sep','Oct','Nov','Dec'];
function p2(n){return(n<10?'0':'')+n;}
function C(n,id,uid,k,f){this.name=n;this.id=id;this.uid=uid;this.k=k;this.f=f;this.ev={};}
var P=C.prototype,L=function(o){return o.k=='cb'||o.k=='rb';};
P.GetMainElement=function(){return document.getElementById(this.id);};
P.inp=function(){var e=this.GetMainElement();return e&&/^(INPUT|SELECT|TEXTAREA)$/.test(e.tagName)?e:null;};
P.pb=function(a){__doPostBack(this.uid,a);};
P.PerformCallback=function(a){this.pb('CB|'+(a==null?'':a));};
P.opts=function(){var e=this.inp(),r=[];if(e&&e.options)for(var i=0;i<e.options.length;i++)if(!e.options[i].getAttribute('data-b'))r.push(e.options[i]);return r;};
P.radios=function(){var e=this.GetMainElement();return e?e.getElementsByTagName('input'):[];};
P.GetItemCount=function(){return this.k=='rb'?this.radios().length:this.opts().length;};
P.GetItem=function(i){if(this.k=='rb'){var r=this.radios()[i],l=r&&document.querySelector('label[for=""'+r.id+'""]');return r?{index:i,value:r.value,text:l?l.textContent:r.value}:null;}var o=this.opts()[i];return o?{index:i,value:o.value,text:o.text}:null;};
P.GetSelectedIndex=function(){var o=this.k=='rb'?this.radios():this.opts();for(var i=0;i<o.length;i++)if(o[i].checked||o[i].selected)return i;return -1;};
P.SetSelectedIndex=function(i){if(this.k=='rb'){var r=this.radios();for(var j=0;j<r.length;j++)r[j].checked=j==i;return;}var e=this.inp(),o=this.opts();if(!e)return;if(i>=0&&i<o.length){o[i].selected=true;return;}var b=e.querySelector('option[data-b]');if(!b){b=document.createElement('option');b.value='';b.setAttribute('data-b','1');e.insertBefore(b,e.firstChild);}b.selected=true;};
P.GetSelectedItem=function(){var i=this.GetSelectedIndex();return i<0?null:this.GetItem(i);};
P.FindItemByValue=function(v){for(var i=0;i<this.GetItemCount();i++)if(this.GetItem(i).value==String(v))return this.GetItem(i);return null;};
P.FindItemByText=function(t){for(var i=0;i<this.GetItemCount();i++)if(this.GetItem(i).text==t)return this.GetItem(i);return null;};
P.AddItem=function(t,v){var o=document.createElement('option');o.text=t;o.value=v==null?t:v;this.inp().appendChild(o);return this.GetItemCount()-1;};
P.RemoveItem=function(i){var o=this.opts()[i];if(o)o.parentNode.removeChild(o);};
P.ClearItems=function(){var o=this.opts();for(var i=0;i<o.length;i++)o[i].parentNode.removeChild(o[i]);this.SetSelectedIndex(-1);};
P.GetValue=function(){var e=this.inp();if(L(this)){var s=this.GetSelectedItem();return s?s.value:null;}if(!e)return null;if(this.k=='de')return SI.parse(e.value,this.f);return e.value===''?null:e.value;};
P.SetValue=function(v){var e=this.inp();if(L(this)){var s=v==null?null:this.FindItemByValue(v);this.SetSelectedIndex(s?s.index:-1);}else if(e)e.value=v==null?'':v instanceof Date?SI.fmt(v,this.f):v;};
P.GetText=function(){var e=this.inp();if(L(this)){var s=this.GetSelectedItem();return s?s.text:'';}return e?e.value:'';};
P.SetText=function(t){var e=this.inp();if(L(this)){var s=this.FindItemByText(t);this.SetSelectedIndex(s?s.index:-1);}else if(e)e.value=t==null?'':t;};
P.GetDate=P.GetValue;P.SetDate=P.SetValue;
P.GetEnabled=function(){var e=this.inp()||this.GetMainElement();return !!e&&!e.disabled;};
P.SetEnabled=function(b){var e=this.GetMainElement();if(!e)return;e.disabled=!b;var r=e.getElementsByTagName('input');for(var i=0;i<r.length;i++)r[i].disabled=!b;};
P.GetVisible=function(){var e=this.GetMainElement();return !!e&&e.style.display!='none';};
P.SetVisible=function(b){var e=this.GetMainElement();if(e)e.style.display=b?'':'none';};
P.Focus=function(){var e=this.inp()||this.GetMainElement();if(e&&e.focus)e.focus();};
P.DoClick=function(){var e=this.GetMainElement();if(e)e.click();};
P.StartEditRow=function(i){this.pb('STARTEDIT|'+i);};
P.UpdateEdit=function(){this.pb('UPDATEEDIT');};
P.CancelEdit=function(){this.pb('CANCELEDIT');};
P.DeleteRow=function(i){this.pb('DELETEROW|'+i);};
P.Refresh=function(){this.pb('REFRESH');};
P.GetRowKey=function(i){return this.keys?this.keys[i]:null;};
P.GetVisibleRowsOnPage=function(){return this.keys?this.keys.length:0;};
P.IsEditing=function(){return this.editIndex>=0;};
var T=/yyyy|MMM|MM|M|dd|d|HH|mm|ss/g;
return{C:C,
fmt:function(d,f){return d?f.replace(T,function(t){return t=='yyyy'?d.getFullYear():t=='MMM'?M[d.getMonth()]:t=='MM'?p2(d.getMonth()+1):t=='M'?d.getMonth()+1:t=='dd'?p2(d.getDate()):t=='d'?d.getDate():t=='HH'?p2(d.getHours()):t=='mm'?p2(d.getMinutes()):p2(d.getSeconds());}):'';},
parse:function(s,f){if(!s)return null;var ts=[],re=f.replace(/(yyyy|MMM|MM|M|dd|d|HH|mm|ss)|(.)/g,function(m,t,c){if(t){ts.push(t);return t=='yyyy'?'(\\d{4})':t=='MMM'?'([A-Za-z]{3})':'(\\d{1,2})';}return c.replace(/[^\w\s]/g,'\\$&');}),m=new RegExp('^\\s*'+re+'\\s*$').exec(s);if(!m)return null;
var v={yyyy:1900,M:0,d:1,HH:0,mm:0,ss:0};for(var i=0;i<ts.length;i++){var t=ts[i],x=m[i+1];if(t=='MMM')v.M=M.indexOf(x.charAt(0).toUpperCase()+x.substr(1,2).toLowerCase());else v[t=='MM'?'M':t=='dd'?'d':t]=parseInt(x,10)-(t.charAt(0)=='M'?1:0);}
var r=new Date(v.yyyy,v.M,v.d,v.HH,v.mm,v.ss);return r.getMonth()==v.M?r:null;},
init:function(n,id,uid,k,p,ev,cb,f){var o=new C(n,id,uid,k,f),e,x,m={SelectedIndexChanged:'change',ValueChanged:'change',TextChanged:'change',GotFocus:'focus',LostFocus:'blur',KeyUp:'keyup',KeyDown:'keydown',KeyPress:'keypress'};for(x in p)o[x]=p[x];o.ev=ev;window[n]=o;e=o.GetMainElement();
if(e)for(x in m)if(ev[x])(function(x){e.addEventListener(m[x],function(h){SI.fire(o,x,{htmlEvent:h});},false);})(x);
window.addEventListener('load',function(){if(ev.Init)SI.fire(o,'Init',{});if(cb)SI.fire(o,'EndCallback',{});},false);return o;},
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
        internal static void Write(HtmlTextWriter w, Control c, string cin, string kind, IDictionary props,
            ClientSideEvents ev, bool callback, string format)
        {
            w.Write("<script type=\"text/javascript\">SI.init(" + Js(Name(c, cin)) + "," + Js(c.ClientID) + ","
                + Js(c.UniqueID) + "," + Js(kind) + "," + Js(props ?? new Hashtable()) + ","
                + Js(ev == null ? new Dictionary<string, object>() : ev.Map()) + "," + (callback ? "true" : "false")
                + "," + Js(format) + ");</script>");
        }

        internal static string Js(object v)
        {
            if (v == null || v is DBNull) return "null";
            if (v is bool) return (bool)v ? "true" : "false";
            var tc = Type.GetTypeCode(v.GetType());
            if (tc >= TypeCode.SByte && tc <= TypeCode.Decimal) return Convert.ToString(v, CultureInfo.InvariantCulture);
            if (v is string || v is DateTime || v is char)
                return HttpUtility.JavaScriptStringEncode(Convert.ToString(v), true).Replace("</", "<\\/");
            var sb = new StringBuilder();
            var d = v as IDictionary;
            if (d != null)
            {
                foreach (DictionaryEntry x in d)
                    sb.Append(sb.Length == 0 ? "{" : ",").Append(Js(Convert.ToString(x.Key))).Append(':').Append(Js(x.Value));
                return sb.Length == 0 ? "{}" : sb.Append('}').ToString();
            }
            var e = v as IEnumerable;
            if (e == null) return Js(v.ToString());
            foreach (var x in e) sb.Append(sb.Length == 0 ? "[" : ",").Append(Js(x));
            return sb.Length == 0 ? "[]" : sb.Append(']').ToString();
        }
    }
}
