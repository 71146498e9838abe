// Stand-in of the Welririx platform (Welririx.UI.Web.Controls): the controls with only the members that
// the billing applets call. Nothing is rendered; the host prints a grid from its data source.
namespace Welririx.UI.Web.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using Welririx.Core;
    using Welririx.Core.Data.Paging;

    public enum GridColumnSortMethod
    {
        Provider,
        None
    }

    public class GridColumn
    {
        public GridColumn(string p_sName, string p_sCaption)
        {
            Name = p_sName;
            Caption = p_sCaption;
        }

        public string Name { get; private set; }

        public string Caption { get; private set; }

        public DataType DataType { get; set; }

        public EditBox.TextFormats Format { get; set; }

        public Unit Width { get; set; }

        public int DecimalPlaces { get; set; }

        public bool HideAlways { get; set; }

        public string ToolTip { get; set; }

        public int ZoomAccessID { get; set; }

        public string ZoomColumn { get; set; }

        public string Zoom { get; set; }

        public string SortProviderAs { get; set; }

        public GridColumnSortMethod SortMethod { get; set; }
    }

    /// <summary>
    /// The grid as first built: columns, options and the pager that fills it.
    /// </summary>
    public class Grid : Control
    {
        private readonly List<GridColumn> m_columns = new List<GridColumn>();

        public List<GridColumn> Columns { get { return m_columns; } }

        public bool MultiSelect { get; set; }

        public bool CanSort { get; set; }

        public string KeyColumn { get; set; }

        public string SortColumn { get; set; }

        public bool SortAscending { get; set; }

        public FreeFormPager DataSource { get; private set; }

        public Result AddData(FreeFormPager p_pager)
        {
            DataSource = p_pager;
            p_pager.Attach();
            return Result.Success;
        }
    }

    /// <summary>
    /// A grid's state on a later request: its pager and the rows the user selected.
    /// </summary>
    public class GridState
    {
        private readonly List<GridRow> m_selectedRows = new List<GridRow>();

        public object DataSource { get; set; }

        public List<GridRow> SelectedRows { get { return m_selectedRows; } }

        /// <summary>
        /// Takes a new pager; the stand-in has one page, so keeping the page changes nothing.
        /// </summary>
        public Result AddData(FreeFormPager p_pager, bool p_bKeepSelections, bool p_bKeepPage)
        {
            DataSource = p_pager;
            if (!p_bKeepSelections)
                ClearSelections();
            p_pager.Attach();
            return Result.Success;
        }

        /// <summary>
        /// Marks the grid for drawing; the host draws it from its data source whenever it prints.
        /// </summary>
        public void Refresh(bool p_bRedraw)
        {
        }

        public void ClearData()
        {
            FreeFormPager l_pager = DataSource as FreeFormPager;
            if (l_pager != null)
                l_pager.DataTable.Clear();
        }

        public void ClearSelections()
        {
            m_selectedRows.Clear();
        }
    }

    public class GridRow
    {
        private readonly Dictionary<string, GridCell> m_cells = new Dictionary<string, GridCell>(StringComparer.OrdinalIgnoreCase);

        public GridRow(DataRow p_row)
        {
            foreach (DataColumn l_column in p_row.Table.Columns)
                m_cells[l_column.ColumnName] = new GridCell(p_row[l_column]);
        }

        public Dictionary<string, GridCell> Cells { get { return m_cells; } }
    }

    public class GridCell
    {
        public GridCell(object p_oValue)
        {
            Value = p_oValue;
        }

        public object Value { get; private set; }
    }

    public class EditBox : TextBox
    {
        public enum TextFormats
        {
            Integer,
            String,
            Date,
            Currency
        }
    }

    public class DropDownBox : Control
    {
        public string SelectedValue { get; set; }
    }

    public class ColorSelector : Control
    {
    }

    public class Label : System.Web.UI.WebControls.Label
    {
    }
}
