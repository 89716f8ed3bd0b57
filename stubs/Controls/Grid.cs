// Stand-in for the DevExpress ASPxGridView (its event arguments in DevExpress.Web.Data), used so that
// the pages run without the vendor's libraries. A data-bound table whose rows are kept in ViewState;
// edit, update, cancel, delete and custom callbacks come back as postbacks (see Client.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;
using DevExpress.Web.Data;

namespace DevExpress.Web.Data
{
    public class ASPxDataDeletingEventArgs : CancelEventArgs
    {
        public readonly OrderedDictionary Keys, Values;
        public ASPxDataDeletingEventArgs(OrderedDictionary keys, OrderedDictionary values) { Keys = keys; Values = values; }
    }
    /// <summary>
    /// The arguments carry no Keys, OldValues or NewValues in this stub, unlike DevExpress, so a
    /// RowUpdating handler has to read the edit form's controls itself.
    /// </summary>
    public class ASPxDataUpdatingEventArgs : CancelEventArgs { }
    public class ASPxDataUpdatedEventArgs : EventArgs { }
    public class ASPxStartRowEditingEventArgs : EventArgs { }
    public delegate void ASPxDataDeletingEventHandler(object sender, ASPxDataDeletingEventArgs e);
    public delegate void ASPxDataUpdatingEventHandler(object sender, ASPxDataUpdatingEventArgs e);
    public delegate void ASPxDataUpdatedEventHandler(object sender, ASPxDataUpdatedEventArgs e);
    public delegate void ASPxStartRowEditingEventHandler(object sender, ASPxStartRowEditingEventArgs e);
}

namespace DevExpress.Web.ASPxGridView
{
    public enum GridViewRowType { Data }
    public enum ColumnCommandButtonType { Edit, Delete }

    [ParseChildren(true)]
    public abstract class GridViewColumn
    {
        public string Caption { get; set; }
        /// <summary>Column order.</summary>
        public int VisibleIndex { get; set; }
        internal virtual string Head { get { return Caption ?? ""; } }
    }
    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get; set; }
        /// <summary>A .NET format such as {0:dd-MM-yyyy}.</summary>
        public string DisplayFormatString { get; set; }
        internal override string Head { get { return Caption ?? FieldName ?? ""; } }
    }
    public class GridViewDataTextColumn : GridViewDataColumn { }
    public class GridViewCommandColumnButton
    {
        public bool Visible { get; set; }
        public string Text { get; set; }
    }
    public class GridViewCommandColumn : GridViewColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewCommandColumnButton EditButton { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewCommandColumnButton DeleteButton { get; set; }
        public GridViewCommandColumn()
        {
            EditButton = new GridViewCommandColumnButton(); DeleteButton = new GridViewCommandColumnButton();
        }
    }
    public class GridViewColumnCollection : Collection<GridViewColumn> { }

    /// <summary>The editing row's edit form (ID "ef" in the grid): the template bound to that row.</summary>
    public class GridViewEditFormTemplateContainer : Control, INamingContainer, IDataItemContainer
    {
        internal GridViewEditFormTemplateContainer(object item, int index) { DataItem = item; VisibleIndex = index; }
        public object DataItem { get; private set; }
        public int VisibleIndex { get; private set; }
        public int DataItemIndex { get { return VisibleIndex; } }
        public int DisplayIndex { get { return VisibleIndex; } }
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public readonly string Parameters;
        public ASPxGridViewCustomCallbackEventArgs(string p) { Parameters = p; }
    }
    public class ASPxGridViewClientJSPropertiesEventArgs : EventArgs
    {
        public readonly Dictionary<string, object> Properties;
        public ASPxGridViewClientJSPropertiesEventArgs(Dictionary<string, object> p) { Properties = p; }
    }
    public class ASPxGridViewCommandButtonEventArgs : EventArgs
    {
        public readonly int VisibleIndex;
        public bool Enabled = true;
        public ASPxGridViewCommandButtonEventArgs(int i) { VisibleIndex = i; }
    }
    public class ASPxGridViewEditFormEventArgs : EventArgs { }
    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        public readonly GridViewRowType RowType;
        public readonly int VisibleIndex;
        public readonly TableRow Row;
        public ASPxGridViewTableRowEventArgs(GridViewRowType t, int i, TableRow r) { RowType = t; VisibleIndex = i; Row = r; }
    }
    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);
    public delegate void ASPxGridViewClientJSPropertiesEventHandler(object sender, ASPxGridViewClientJSPropertiesEventArgs e);
    public delegate void ASPxGridViewCommandButtonEventHandler(object sender, ASPxGridViewCommandButtonEventArgs e);
    public delegate void ASPxGridViewEditFormEventHandler(object sender, ASPxGridViewEditFormEventArgs e);
    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);

    /// <summary>A grid over a DataTable, a DataSet's first table or a DataSourceID; no paging or sorting,
    /// so a visible index is the row's position.</summary>
    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : DataBoundControl, IPostBackEventHandler, INamingContainer
    {
        DataTable dt = new DataTable();
        int ei = -1;
        GridViewEditFormTemplateContainer ef;
        bool efRaised, callback;

        public ASPxGridView()
        {
            Columns = new GridViewColumnCollection();
            ClientSideEvents = new ClientSideEvents();
        }

        [PersistenceMode(PersistenceMode.InnerProperty)] public GridViewColumnCollection Columns { get; private set; }
        [PersistenceMode(PersistenceMode.InnerProperty)] public ClientSideEvents ClientSideEvents { get; set; }
        /// <summary>Markup &lt;EditFormTemplate&gt; (the vendor's Templates.EditForm): Mono cannot compile a template inside &lt;Templates&gt;.</summary>
        [Browsable(false), PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewEditFormTemplateContainer))]
        public ITemplate EditFormTemplate { get; set; }
        public string KeyFieldName { get; set; }
        public string ClientInstanceName { get; set; }
        public int EditingRowVisibleIndex { get { return ei; } }

        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;
        public event ASPxGridViewClientJSPropertiesEventHandler CustomJSProperties;
        public event ASPxGridViewCommandButtonEventHandler CommandButtonInitialize;
        public event ASPxGridViewEditFormEventHandler HtmlEditFormCreated;
        public event ASPxGridViewTableRowEventHandler HtmlRowCreated;
        public event ASPxDataDeletingEventHandler RowDeleting;
        public event ASPxDataUpdatingEventHandler RowUpdating;
        public event ASPxDataUpdatedEventHandler RowUpdated;
        public event ASPxStartRowEditingEventHandler CancelRowEditing;

        /// <summary>
        /// An empty body: this grid never sorts, so there is nothing to clear, while in DevExpress
        /// it removes the sort from every column.
        /// </summary>
        public void ClearSort() { }

        /// <summary>The field's value (DBNull when empty); null past the rows.</summary>
        public object GetRowValues(int visibleIndex, string fieldName)
        {
            if (visibleIndex < 0 || visibleIndex >= dt.Rows.Count) return null;
            return dt.Columns.Contains(fieldName) ? dt.Rows[visibleIndex][fieldName] : null;
        }

        public Control FindEditFormTemplateControl(string id)
        {
            if (ef == null && ei >= 0) BuildEditForm();
            return ef == null ? null : ef.FindControl(id);
        }

        public void StartEdit(int visibleIndex) { ei = visibleIndex; BuildEditForm(); }

        public void CancelEdit() { ei = -1; CancelEditForm(); }

        /// <summary>HtmlEditFormCreated (once per form), then RowUpdating; unless cancelled, the end of the
        /// edit and RowUpdated. The page writes the row itself, so there is no data source update.</summary>
        public void UpdateEdit()
        {
            if (ei < 0) return;
            RaiseEditFormCreated();
            var e = new ASPxDataUpdatingEventArgs();
            if (RowUpdating != null) RowUpdating(this, e);
            if (e.Cancel) return;
            CancelEdit();
            if (RowUpdated != null) RowUpdated(this, new ASPxDataUpdatedEventArgs());
        }

        /// <summary>RowDeleting; unless cancelled, a DataSourceID's Delete.</summary>
        public void DeleteRow(int visibleIndex)
        {
            var e = new ASPxDataDeletingEventArgs(Keys(visibleIndex), Values(visibleIndex));
            if (RowDeleting != null) RowDeleting(this, e);
            var v = e.Cancel || !IsBoundUsingDataSourceID ? null : GetData();
            if (v != null && v.CanDelete) { v.Delete(e.Keys, e.Values, (r, x) => false); DataBind(); }
        }

        OrderedDictionary Keys(int i)
        {
            var d = new OrderedDictionary();
            // KeyFieldName is looked up as one column, so a list of key fields separated by
            // semicolons, which DevExpress accepts, leaves Keys empty here.
            if (i >= 0 && i < dt.Rows.Count && dt.Columns.Contains(KeyFieldName)) d[KeyFieldName] = dt.Rows[i][KeyFieldName];
            return d;
        }

        OrderedDictionary Values(int i)
        {
            var d = new OrderedDictionary();
            if (i >= 0 && i < dt.Rows.Count) foreach (DataColumn c in dt.Columns) d[c.ColumnName] = dt.Rows[i][c];
            return d;
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            var t = new DataTable();
            var ps = data is ITypedList ? ((ITypedList)data).GetItemProperties(null) : null;
            foreach (object o in data ?? new object[0])
            {
                if (ps == null) ps = TypeDescriptor.GetProperties(o);
                if (t.Columns.Count == 0) foreach (PropertyDescriptor p in ps) t.Columns.Add(p.Name, typeof(object));
                t.Rows.Add(ps.Cast<PropertyDescriptor>().Select(p => p.GetValue(o) ?? DBNull.Value).ToArray());
            }
            if (t.Columns.Count == 0 && ps != null) foreach (PropertyDescriptor p in ps) t.Columns.Add(p.Name, typeof(object));
            dt = t;
            BuildEditForm();
        }

        // The edit form is made anew, without ViewState, whenever the grid is bound (or after Load):
        // made during Load, its editors get their posted values in ASP.NET's second post-data pass.
        void BuildEditForm()
        {
            CancelEditForm();
            if (ei >= dt.Rows.Count) ei = -1;
            if (ei < 0) return;
            ef = new GridViewEditFormTemplateContainer(dt.DefaultView[ei], ei) { ID = "ef", EnableViewState = false };
            if (EditFormTemplate != null) EditFormTemplate.InstantiateIn(ef);
            Controls.Add(ef);
            ef.DataBind();
            efRaised = false;
        }

        void CancelEditForm() { if (ef != null) Controls.Remove(ef); ef = null; }

        internal void RaiseEditFormCreated()
        {
            if (ef == null && ei >= 0) BuildEditForm();
            if (ef == null || efRaised) return;
            efRaised = true;
            if (HtmlEditFormCreated != null) HtmlEditFormCreated(this, new ASPxGridViewEditFormEventArgs());
        }

        protected override void OnLoad(EventArgs e) { base.OnLoad(e); if (ef == null && ei >= 0) BuildEditForm(); }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); RaiseEditFormCreated(); SIClient.Prepare(this); }

        void IPostBackEventHandler.RaisePostBackEvent(string a)
        {
            callback = true;
            int p = (a = a ?? "").IndexOf('|'), i;
            string cmd = p < 0 ? a : a.Substring(0, p), arg = p < 0 ? "" : a.Substring(p + 1);
            int.TryParse(arg, out i);
            if (cmd == "CB" && CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(arg));
            if (cmd == "STARTEDIT") StartEdit(i);
            if (cmd == "UPDATEEDIT") UpdateEdit();
            if (cmd == "DELETEROW") DeleteRow(i);
            if (cmd != "CANCELEDIT") return;
            if (CancelRowEditing != null) CancelRowEditing(this, new ASPxStartRowEditingEventArgs());
            CancelEdit();
        }

        protected override object SaveViewState()
        {
            return new object[] { base.SaveViewState(), dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(),
                dt.Rows.Cast<DataRow>().Select(r => (object)r.ItemArray.Select(x => x is DBNull ? null : x).ToArray()).ToArray(), ei };
        }

        protected override void LoadViewState(object state)
        {
            var a = (object[])state;
            base.LoadViewState(a[0]);
            dt = new DataTable();
            foreach (string c in (string[])a[1]) dt.Columns.Add(c, typeof(object));
            foreach (object[] r in (object[])a[2]) dt.Rows.Add(r.Select(x => x ?? DBNull.Value).ToArray());
            ei = (int)a[3];
        }

        /// <summary>
        /// Every column is shown, ordered by VisibleIndex, so a negative VisibleIndex puts a column
        /// first here, while in DevExpress it hides the column.
        /// </summary>
        List<GridViewColumn> Shown() { return Columns.OrderBy(c => c.VisibleIndex).ToList(); }

        string CellText(GridViewDataColumn c, int i)
        {
            object v = c.FieldName != null && dt.Columns.Contains(c.FieldName) ? dt.Rows[i][c.FieldName] : null;
            var f = c.DisplayFormatString;
            // The format goes straight to string.Format, so one with no {0} placeholder, such as
            // dd-MM-yyyy, is written as it stands in every cell, while DevExpress also takes such
            // a bare format and applies it to the value.
            return v == null || v is DBNull ? "" : string.IsNullOrEmpty(f) ? Convert.ToString(v) : string.Format(f, v);
        }

        /// <summary>For the exporter: the captions, then the rows' texts, of the shown data columns.</summary>
        internal List<string[]> ExportRows()
        {
            var cs = Shown().OfType<GridViewDataColumn>().ToList();
            var rows = new List<string[]> { cs.Select(c => c.Head).ToArray() };
            for (int i = 0; i < dt.Rows.Count; i++) rows.Add(cs.Select(c => CellText(c, i)).ToArray());
            return rows;
        }

        string Link(string arg, string text)
        {
            return "<a href=\"" + HttpUtility.HtmlAttributeEncode("javascript:__doPostBack(" + SIClient.Js(UniqueID) + "," + SIClient.Js(arg) + ")")
                + "\" class=\"si-cmd\">" + HttpUtility.HtmlEncode(text) + "</a> ";
        }

        string Cmd(GridViewCommandColumnButton b, ColumnCommandButtonType t, int i, string cmd)
        {
            var e = new ASPxGridViewCommandButtonEventArgs(i);
            // The handler runs once for each visible button, but the arguments have no ButtonType,
            // so it cannot tell Edit from Delete, unlike DevExpress, whose arguments name the
            // button; setting Enabled affects only the button of that call.
            if (b.Visible && CommandButtonInitialize != null) CommandButtonInitialize(this, e);
            string x = b.Text ?? t.ToString();
            return !b.Visible ? "" : e.Enabled ? Link(cmd + i, x) : "<span class=\"si-cmd si-disabled\" style=\"color:gray\">" + HttpUtility.HtmlEncode(x) + "</span> ";
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void AddAttributesToRender(HtmlTextWriter w)
        {
            if (ID == null) w.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            base.AddAttributesToRender(w);
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            var cs = Shown();
            string span = "<td colspan=\"" + Math.Max(1, cs.Count) + "\">";
            w.Write("<table id=\"" + ClientID + "_DXMainTable\" class=\"si-grid\" cellspacing=\"0\" cellpadding=\"4\" border=\"1\" style=\"border-collapse:collapse\"><tr class=\"si-grid-header\">");
            foreach (var c in cs) w.Write("<th>" + HttpUtility.HtmlEncode(c.Head) + "</th>");
            w.Write("</tr>");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                if (i == ei && ef != null)
                {
                    w.Write("<tr id=\"" + ClientID + "_DXEditingRow\" class=\"si-grid-editrow\">" + span);
                    ef.RenderControl(w);
                    w.Write("<div class=\"si-grid-editbuttons\">" + Link("UPDATEEDIT", "Update")
                        + Link("CANCELEDIT", "Cancel") + "</div></td></tr>");
                    continue;
                }
                var tr = new TableRow { CssClass = "si-grid-row" };
                tr.Attributes["id"] = ClientID + "_DXDataRow" + i;
                foreach (var c in cs)
                {
                    var d = c as GridViewDataColumn;
                    var m = c as GridViewCommandColumn;
                    tr.Cells.Add(new TableCell { Text = d != null ? HttpUtility.HtmlEncode(CellText(d, i)) : m == null ? "" :
                        Cmd(m.EditButton, ColumnCommandButtonType.Edit, i, "STARTEDIT|") + Cmd(m.DeleteButton, ColumnCommandButtonType.Delete, i, "DELETEROW|") });
                }
                if (HtmlRowCreated != null) HtmlRowCreated(this, new ASPxGridViewTableRowEventArgs(GridViewRowType.Data, i, tr));
                tr.RenderControl(w);
            }
            if (dt.Rows.Count == 0) w.Write("<tr class=\"si-grid-empty\">" + span + "No data to display</td></tr>");
            w.Write("</table>");
        }

        protected override void Render(HtmlTextWriter w)
        {
            base.Render(w);
            var p = new Dictionary<string, object>();
            if (CustomJSProperties != null) CustomJSProperties(this, new ASPxGridViewClientJSPropertiesEventArgs(p));
            p["editIndex"] = ei;
            SIClient.Write(w, this, ClientInstanceName, p, ClientSideEvents, callback);
        }
    }
}
