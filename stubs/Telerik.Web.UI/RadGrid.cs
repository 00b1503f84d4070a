// Stand-in for Telerik's RadGrid (Telerik.Web.UI is not served): a data-bound WebControl that renders its rows as
// a plain <table>. It binds from DataSource/DataSourceID (DataTable, DataSet, reader, list, SqlDataSource),
// asks for data through NeedDataSource on the first load and on Rebind(), keeps its rows in view state across
// postbacks, and raises ItemCommand when a button or link in a row posts back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    public class GridNeedDataSourceEventArgs : EventArgs
    {
    }

    public class GridCommandEventArgs : CommandEventArgs
    {
        public GridCommandEventArgs(GridDataItem item, object commandSource, CommandEventArgs originalArgs)
            : base(originalArgs)
        {
            Item = item;
            CommandSource = commandSource;
        }

        public GridDataItem Item { get; private set; }
        public object CommandSource { get; private set; }
    }

    // One row of the grid; the naming container and data item of its cells' controls.
    public class GridDataItem : TableRow, IDataItemContainer
    {
        public GridDataItem(object dataItem, int itemIndex)
        {
            DataItem = dataItem;
            ItemIndex = itemIndex;
        }

        public object DataItem { get; set; }
        public int ItemIndex { get; private set; }

        int IDataItemContainer.DataItemIndex
        {
            get { return ItemIndex; }
        }

        int IDataItemContainer.DisplayIndex
        {
            get { return ItemIndex; }
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            var command = args as CommandEventArgs;
            if (command == null || command is GridCommandEventArgs)
                return false;
            RaiseBubbleEvent(this, new GridCommandEventArgs(this, source, command));
            return true;
        }
    }

    public class GridDataItemCollection : IEnumerable<GridDataItem>
    {
        private readonly List<GridDataItem> _items = new List<GridDataItem>();

        public int Count
        {
            get { return _items.Count; }
        }

        public GridDataItem this[int index]
        {
            get { return _items[index]; }
        }

        internal void Add(GridDataItem item)
        {
            _items.Add(item);
        }

        internal void Clear()
        {
            _items.Clear();
        }

        public IEnumerator<GridDataItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class GridTableView
    {
        private readonly GridColumnCollection _columns = new GridColumnCollection();
        private readonly GridDataItemCollection _items = new GridDataItemCollection();
        private readonly RadGrid _owner;

        public GridTableView(RadGrid owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// AutoGenerateColumns defaults to false here, and nothing reads it when rows are built, so
        /// only the declared columns appear. Telerik's RadGrid defaults it to true and adds a
        /// column for each data field.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }

        public string NoMasterRecordsText { get; set; } = "No records to display.";

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns
        {
            get { return _columns; }
        }

        public GridDataItemCollection Items
        {
            get
            {
                _owner._EnsureItems();
                return _items;
            }
        }

        internal GridDataItemCollection ItemList
        {
            get { return _items; }
        }

        public GridColumn GetColumn(string uniqueName)
        {
            GridColumn column = Columns.FirstOrDefault(c => string.Equals(c.UniqueName, uniqueName, StringComparison.OrdinalIgnoreCase));
            if (column == null)
                throw new InvalidOperationException("Cannot find a column with UniqueName '" + uniqueName + "'.");
            return column;
        }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class RadGrid : CompositeDataBoundControl
    {
        private readonly GridTableView _masterTableView;
        private bool _boundThisRequest;

        public RadGrid()
        {
            _masterTableView = new GridTableView(this);
        }

        public event GridNeedDataSourceEventHandler NeedDataSource;

        public event GridCommandEventHandler ItemCommand;

        public string Skin
        {
            // An unset Skin gives an empty string, so the rendered class becomes RadGrid RadGrid_
            // with nothing after the underscore. Telerik falls back to its Default skin instead.
            get { return (string)ViewState["Skin"] ?? ""; }
            set { ViewState["Skin"] = value; }
        }

        public bool AutoGenerateColumns
        {
            get { return MasterTableView.AutoGenerateColumns; }
            set { MasterTableView.AutoGenerateColumns = value; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView
        {
            get { return _masterTableView; }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns
        {
            get { return MasterTableView.Columns; }
        }

        public GridDataItemCollection Items
        {
            get { return MasterTableView.Items; }
        }

        // Asks the page for data through NeedDataSource and binds to it.
        public void Rebind()
        {
            if (NeedDataSource != null)
                NeedDataSource(this, new GridNeedDataSourceEventArgs());
            DataBind();
        }

        public override void DataBind()
        {
            _boundThisRequest = true;
            base.DataBind();
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }

        // First load: a grid that gets its data through NeedDataSource binds here unless the page bound it already.
        protected override void OnPreRender(EventArgs e)
        {
            if (!_boundThisRequest && ViewState["_Bound"] == null && NeedDataSource != null && DataSourceID.Length == 0)
                Rebind();
            base.OnPreRender(e);
        }

        internal void _EnsureItems()
        {
            EnsureChildControls();
        }

        protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
        {
            MasterTableView.ItemList.Clear();
            IList<object> rows = dataSource.Cast<object>().ToList();
            if (dataBinding)
                ViewState["_Bound"] = true;

            List<GridColumn> columns = MasterTableView.Columns.ToList();
            for (int index = 0; index < rows.Count; index++)
            {
                var item = new GridDataItem(dataBinding ? rows[index] : null, index);
                Controls.Add(item);
                foreach (GridColumn column in columns)
                {
                    var cell = new TableCell();
                    item.Cells.Add(cell);
                    column.InitializeCell(cell, item);
                }
                if (dataBinding)
                    item.DataBind();
                MasterTableView.ItemList.Add(item);
            }
            return rows.Count;
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            var command = args as GridCommandEventArgs;
            if (command == null)
                return false;
            if (ItemCommand != null)
                ItemCommand(this, command);
            return true;
        }

        // Column headers and visibility set in code are kept across postbacks.
        protected override object SaveViewState()
        {
            object[] columns = MasterTableView.Columns.Select(c => (object)new Pair(c.HeaderText, c.Visible)).ToArray();
            return new Pair(base.SaveViewState(), columns);
        }

        protected override void LoadViewState(object savedState)
        {
            var state = savedState as Pair;
            if (state == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(state.First);
            var columns = (object[])state.Second;
            for (int i = 0; i < columns.Length && i < MasterTableView.Columns.Count; i++)
            {
                var column = (Pair)columns[i];
                MasterTableView.Columns[i].HeaderText = (string)column.First;
                MasterTableView.Columns[i].Visible = (bool)column.Second;
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            string cssClass = CssClass;
            CssClass = ("RadGrid RadGrid_" + Skin + " " + cssClass).Trim();
            base.AddAttributesToRender(writer);
            CssClass = cssClass;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            List<GridColumn> columns = MasterTableView.Columns.ToList();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "rgMasterTable");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);

            writer.RenderBeginTag(HtmlTextWriterTag.Thead);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (GridColumn column in columns.Where(c => c.Visible))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rgHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.Write(column.HeaderText);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.RenderEndTag();

            writer.RenderBeginTag(HtmlTextWriterTag.Tbody);
            GridDataItemCollection items = MasterTableView.Items;
            if (items.Count == 0)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rgNoRecords");
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.AddAttribute(HtmlTextWriterAttribute.Colspan, Math.Max(1, columns.Count(c => c.Visible)).ToString());
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.Write(MasterTableView.NoMasterRecordsText);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            foreach (GridDataItem item in items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, item.ItemIndex % 2 == 0 ? "rgRow" : "rgAltRow");
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                for (int i = 0; i < columns.Count && i < item.Cells.Count; i++)
                {
                    if (columns[i].Visible)
                        item.Cells[i].RenderControl(writer);
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();

            writer.RenderEndTag();
        }
    }
}
