// Stand-ins for the Telerik RadGrid column types (Telerik.Web.UI is not served): each column fills its cell of
// every row, from the row's data item when the grid is bound.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    [ParseChildren(true), PersistChildren(false)]
    public abstract class GridColumn
    {
        private string _uniqueName;

        public string UniqueName
        {
            get { return _uniqueName ?? DefaultUniqueName; }
            set { _uniqueName = value; }
        }

        public string HeaderText { get; set; }

        [DefaultValue(true)]
        public bool Visible { get; set; } = true;

        protected virtual string DefaultUniqueName
        {
            get { return ""; }
        }

        // Builds the cell's content; binding happens in the cell's DataBinding event.
        public abstract void InitializeCell(TableCell cell, GridDataItem item);
    }

    public class GridBoundColumn : GridColumn
    {
        public string DataField { get; set; }
        public string DataFormatString { get; set; }

        protected override string DefaultUniqueName
        {
            get { return DataField ?? ""; }
        }

        public override void InitializeCell(TableCell cell, GridDataItem item)
        {
            cell.DataBinding += (sender, e) =>
            {
                object value = DataBinder.GetPropertyValue(item.DataItem, DataField);
                cell.Text = value == null || value is DBNull ? "&nbsp;"
                    : string.IsNullOrEmpty(DataFormatString) ? value.ToString() : string.Format(DataFormatString, value);
            };
        }
    }

    public class GridTemplateColumn : GridColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridDataItem))]
        public ITemplate ItemTemplate { get; set; }

        public override void InitializeCell(TableCell cell, GridDataItem item)
        {
            if (ItemTemplate != null)
                ItemTemplate.InstantiateIn(cell);
        }
    }

    public class GridHyperLinkColumn : GridColumn
    {
        public string Text { get; set; }
        public string DataTextField { get; set; }
        public string DataTextFormatString { get; set; }
        public string NavigateUrl { get; set; }
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataNavigateUrlFields { get; set; }
        public string DataNavigateUrlFormatString { get; set; }
        public string Target { get; set; }

        public override void InitializeCell(TableCell cell, GridDataItem item)
        {
            var link = new HyperLink { Text = Text, NavigateUrl = NavigateUrl, Target = Target };
            cell.Controls.Add(link);
            cell.DataBinding += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(DataTextField))
                    link.Text = _Format(DataTextFormatString, DataBinder.GetPropertyValue(item.DataItem, DataTextField));
                if (DataNavigateUrlFields != null && DataNavigateUrlFields.Length > 0)
                    link.NavigateUrl = string.Format(DataNavigateUrlFormatString ?? "{0}",
                        DataNavigateUrlFields.Select(f => DataBinder.GetPropertyValue(item.DataItem, f.Trim())).ToArray());
            };
        }

        internal static string _Format(string format, object value)
        {
            return string.IsNullOrEmpty(format) ? Convert.ToString(value) : string.Format(format, value);
        }
    }

    public enum GridButtonColumnType
    {
        LinkButton,
        PushButton
    }

    public class GridButtonColumn : GridColumn
    {
        public string CommandName { get; set; }
        public string CommandArgument { get; set; }
        public string Text { get; set; }
        public string DataTextField { get; set; }
        public string DataTextFormatString { get; set; }
        public GridButtonColumnType ButtonType { get; set; }

        protected override string DefaultUniqueName
        {
            get { return CommandName ?? ""; }
        }

        public override void InitializeCell(TableCell cell, GridDataItem item)
        {
            IButtonControl button = ButtonType == GridButtonColumnType.PushButton ? (IButtonControl)new Button() : new LinkButton();
            button.CommandName = CommandName;
            button.CommandArgument = CommandArgument;
            button.Text = Text;
            button.CausesValidation = false;
            cell.Controls.Add((Control)button);
            cell.DataBinding += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(DataTextField))
                    button.Text = GridHyperLinkColumn._Format(DataTextFormatString, DataBinder.GetPropertyValue(item.DataItem, DataTextField));
            };
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        public GridColumn FindByUniqueName(string uniqueName)
        {
            // In Telerik, FindByUniqueName throws when no column has the name and
            // FindByUniqueNameSafe returns null. This stub returns null through FirstOrDefault
            // instead of throwing.
            return this.FirstOrDefault(c => string.Equals(c.UniqueName, uniqueName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
