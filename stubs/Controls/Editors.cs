// Stand-in for the DevExpress ASP.NET editors (ASPxComboBox, ASPxDateEdit, ASPxTextBox, ASPxButton,
// ASPxRadioButtonList), used so that the pages run without the vendor's libraries: Web Forms controls
// with only what the pages and their views use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxEditors
{
    public class ListEditItem
    {
        public ListEditItem() { }
        public ListEditItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; set; }
        public object Value { get; set; }
        public override string ToString() { return Text; }
        internal static string Key(object v) { return v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.InvariantCulture); }
    }

    public class ListEditItemCollection : Collection<ListEditItem>
    {
        internal Action Before, After;
        internal int Find(string s, bool text)
        {
            for (int i = 0; i < Count; i++) if ((text ? this[i].Text ?? "" : ListEditItem.Key(this[i].Value)) == s) return i;
            return -1;
        }
        void Do(Action a) { if (Before != null) Before(); a(); if (After != null) After(); }
        protected override void InsertItem(int i, ListEditItem x) { base.InsertItem(i, x); if (After != null) After(); }
        protected override void ClearItems() { Do(() => base.ClearItems()); }
    }

    public class ListBoxColumn
    {
        public string Name { get; set; }
        public string FieldName { get; set; }
        public Unit Width { get; set; }
    }
    public class ListBoxColumnCollection : Collection<ListBoxColumn> { }

    /// <summary>A &lt;select&gt;. Nothing is selected until an index, value or text is set or posted; a value or
    /// text not among the items waits for them (binding keeps the selected value). With Columns, an item's
    /// text is the first column's field.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxComboBox : DataBoundControl, IPostBackDataHandler, IPostBackEventHandler
    {
        readonly ListEditItemCollection items = new ListEditItemCollection();
        int idx = -1;
        string pv, pt; // a value or a text still to be found among the items
        bool loading, callback;

        public ASPxComboBox()
        {
            items.Before = Keep;
            items.After = () => { if (!loading) Resolve(); };
            Columns = new ListBoxColumnCollection(); ClientSideEvents = new ClientSideEvents(); JSProperties = new Dictionary<string, object>();
        }

        [PersistenceMode(PersistenceMode.InnerProperty)] public ListEditItemCollection Items { get { return items; } }
        [PersistenceMode(PersistenceMode.InnerProperty)] public ListBoxColumnCollection Columns { get; private set; }
        [PersistenceMode(PersistenceMode.InnerProperty)] public ClientSideEvents ClientSideEvents { get; set; }
        [Browsable(false)] public Dictionary<string, object> JSProperties { get; private set; }
        public string ClientInstanceName { get; set; }
        public string TextField { get; set; }
        public string ValueField { get; set; }
        /// <summary>Set in the markup (always System.String); Value gives the item's value as it is.</summary>
        public string ValueType { get; set; }
        public bool AutoPostBack { get; set; }
        public bool ReadOnly { get; set; }
        public event EventHandler SelectedIndexChanged;
        public event CallbackEventHandlerBase Callback;

        void Keep() { if (pv == null && pt == null && idx >= 0 && idx < items.Count) { pv = ListEditItem.Key(items[idx].Value); idx = -1; } }

        void Resolve()
        {
            int k = pt != null ? items.Find(pt, true) : -1;
            if (k < 0 && (pv ?? pt) != null) k = items.Find(pv ?? pt, false);
            if (k >= 0) { idx = k; pv = pt = null; }
        }

        void Select(string value, string text) { idx = -1; pv = value; pt = text; Resolve(); }

        public int SelectedIndex { get { Resolve(); return idx < items.Count ? idx : -1; } set { idx = value; pv = pt = null; } }

        public ListEditItem SelectedItem
        {
            get { int i = SelectedIndex; return i >= 0 ? items[i] : null; }
        }

        public object Value
        {
            get { var s = SelectedItem; return s != null ? s.Value : pv; }
            set { Select(value == null || value is DBNull ? null : ListEditItem.Key(value), null); }
        }

        /// <summary>Setting Text selects the item with that text, else the one with that value.</summary>
        public string Text
        {
            get { var s = SelectedItem; return s != null ? s.Text ?? "" : pt ?? ""; }
            set { Select(null, value); }
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            Keep();
            loading = true;
            items.Clear();
            string tf = Columns.Count > 0 ? Columns[0].FieldName : TextField;
            foreach (object o in data ?? new object[0])
            {
                object t = DataBinder.GetPropertyValue(o, tf), v = DataBinder.GetPropertyValue(o, ValueField);
                items.Add(new ListEditItem(Convert.ToString(t), v is DBNull ? null : v));
            }
            loading = false;
            Resolve();
        }

        protected override object SaveViewState()
        {
            var t = new string[items.Count];
            var v = new object[items.Count];
            for (int i = 0; i < t.Length; i++) { t[i] = items[i].Text; v[i] = items[i].Value is DBNull ? null : items[i].Value; }
            return new object[] { base.SaveViewState(), t, v, idx, pv, pt };
        }

        protected override void LoadViewState(object state)
        {
            var a = (object[])state;
            base.LoadViewState(a[0]);
            loading = true;
            items.Clear();
            for (int i = 0; i < ((string[])a[1]).Length; i++) items.Add(new ListEditItem(((string[])a[1])[i], ((object[])a[2])[i]));
            loading = false;
            idx = (int)a[3]; pv = (string)a[4]; pt = (string)a[5];
        }

        bool IPostBackDataHandler.LoadPostData(string key, NameValueCollection post)
        {
            string v = post[key];
            var s = SelectedItem;
            if (v == null || !IsEnabled || ReadOnly || v == (s == null ? "" : ListEditItem.Key(s.Value))) return false;
            Select(v.Length == 0 ? null : v, null);
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty); }

        // "CB|arg" (client PerformCallback) raises Callback; inside a grid's edit form, the grid's
        // HtmlEditFormCreated comes first.
        void IPostBackEventHandler.RaisePostBackEvent(string a)
        {
            // A client PerformCallback reaches here as a full postback, so the whole page runs and
            // is rendered again, unlike DevExpress, where a callback is an asynchronous request
            // that renders only the combo box.
            if (a == null || !a.StartsWith("CB|")) return;
            callback = true;
            for (Control p = Parent; p != null; p = p.Parent)
                if (p is global::DevExpress.Web.ASPxGridView.ASPxGridView) { ((global::DevExpress.Web.ASPxGridView.ASPxGridView)p).RaiseEditFormCreated(); break; }
            if (Callback != null) Callback(this, new CallbackEventArgsBase(a.Substring(3)));
        }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); SIClient.Prepare(this); }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        protected override void AddAttributesToRender(HtmlTextWriter w)
        {
            if (ID == null) w.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            base.AddAttributesToRender(w);
            w.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (ReadOnly && IsEnabled) w.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            if (AutoPostBack && Page != null) w.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            int sel = SelectedIndex;
            if (sel < 0) w.Write("<option value=\"\" data-b=\"1\" selected=\"selected\"></option>");
            for (int i = 0; i < items.Count; i++)
                w.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(ListEditItem.Key(items[i].Value)) + "\""
                    + (i == sel ? " selected=\"selected\"" : "") + ">" + HttpUtility.HtmlEncode(items[i].Text) + "</option>");
        }

        protected override void Render(HtmlTextWriter w)
        {
            base.Render(w);
            SIClient.Write(w, this, ClientInstanceName, JSProperties, ClientSideEvents, callback);
        }
    }

    /// <summary>A TextBox; no script uses it on the client, so it has no client object.</summary>
    public class ASPxTextBox : TextBox { }

    /// <summary>A text box holding a date written in EditFormatString (default dd-MM-yyyy).</summary>
    public class ASPxDateEdit : ASPxTextBox
    {
        public string EditFormatString { get { return (string)ViewState["f"] ?? "dd-MM-yyyy"; } set { ViewState["f"] = value; } }
        /// <summary>
        /// MinDate and MaxDate are kept but never checked in this stub, unlike DevExpress, where
        /// they limit the dates the editor accepts.
        /// </summary>
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }
        public event EventHandler ValueChanged;

        /// <summary>A DateTime, or null when empty; a string set here is parsed.</summary>
        public object Value
        {
            get { return ViewState["v"]; }
            set
            {
                DateTime t;
                var s = (value as string ?? "").Trim();
                ViewState["v"] = value is DateTime ? value : s.Length > 0 && (DateTime.TryParseExact(s, EditFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)
                    || DateTime.TryParse(s, out t) || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) ? (object)t : null;
            }
        }

        public DateTime Date { get { return Value is DateTime ? (DateTime)Value : DateTime.MinValue; } set { Value = value == DateTime.MinValue ? null : (object)value; } }

        public override string Text
        {
            get { return Value is DateTime ? ((DateTime)Value).ToString(EditFormatString, CultureInfo.InvariantCulture) : ""; }
            set { Value = value; }
        }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); if (ValueChanged != null) ValueChanged(this, e); }
    }

    /// <summary>A Button; AutoPostBack="False": a click only runs the client Click (unless it sets e.processOnServer = true).</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxButton : Button
    {
        public ASPxButton() { AutoPostBack = true; ClientSideEvents = new ClientSideEvents(); }
        public bool AutoPostBack { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)] public ClientSideEvents ClientSideEvents { get; set; }
        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); SIClient.Prepare(this); }
        protected override void Render(HtmlTextWriter w)
        {
            OnClientClick = "var e=SI.fire(" + SIClient.Js(ClientID) + ",'Click',{processOnServer:"
                + (AutoPostBack ? "true" : "false") + "});if(!e.processOnServer)return false;";
            base.Render(w);
            SIClient.Write(w, this, null, null, ClientSideEvents, false);
        }
    }

    /// <summary>A RadioButtonList: &lt;Items&gt;&lt;asp:ListItem Text=".." Value=".." /&gt;&lt;/Items&gt;.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxRadioButtonList : RadioButtonList
    {
        public ASPxRadioButtonList() { ClientSideEvents = new ClientSideEvents(); }
        [PersistenceMode(PersistenceMode.InnerProperty)] public ClientSideEvents ClientSideEvents { get; set; }

        /// <summary>The selected item's value, or null.</summary>
        public object Value
        {
            // Value can only be read here, unlike DevExpress, where setting it selects the item
            // with that value; select through SelectedIndex or SelectedValue instead.
            get { return SelectedIndex < 0 ? null : SelectedValue; }
        }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); SIClient.Prepare(this); }
        protected override void Render(HtmlTextWriter w) { base.Render(w); SIClient.Write(w, this, null, null, ClientSideEvents, false); }
    }
}
