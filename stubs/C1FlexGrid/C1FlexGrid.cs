// Stand-in for the third-party grid control C1.Win.C1FlexGrid.C1FlexGrid, which can't be had
// here. It is a WinForms control on a DataGridView with only the members that BXD's forms call.
// As in the real grid, row 0 is the header row and column 0 the fixed column in every index.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
	public delegate void RowColEventHandler(object sender, RowColEventArgs e);
	public delegate void RangeEventHandler(object sender, RangeEventArgs e);

	public class RowColEventArgs : EventArgs
	{
		public RowColEventArgs(int row, int col)
		{
			Row = row;
			Col = col;
		}
		public int Row { get; private set; }
		public int Col { get; private set; }
	}

	/// <summary>
	/// Has no members in this stub, unlike the real RangeEventArgs, which carries OldRange and
	/// NewRange.
	/// </summary>
	public class RangeEventArgs : EventArgs
	{
	}

	public class CellStyle
	{
		private readonly DataGridViewColumn column;
		internal CellStyle(DataGridViewColumn column)
		{
			this.column = column;
		}
		public Color BackColor
		{
			get { return column == null ? Color.Empty : column.DefaultCellStyle.BackColor; }
			set { if (column != null) column.DefaultCellStyle.BackColor = value; }
		}
	}

	public class Column
	{
		private readonly C1FlexGrid grid;
		internal readonly DataGridViewColumn View; // null for the fixed column 0
		internal string Editor;
		private bool allowEditing = true;

		internal Column(C1FlexGrid grid, DataGridViewColumn view)
		{
			this.grid = grid;
			View = view;
			if (view != null)
				view.Tag = this;
		}
		public string Name
		{
			get { return View == null ? "" : View.Name; }
		}
		public bool Visible
		{
			get { return View == null ? grid.View.RowHeadersVisible : View.Visible; }
			set
			{
				if (View == null)
					grid.View.RowHeadersVisible = value;
				else
					View.Visible = value;
			}
		}
		public bool AllowEditing
		{
			get { return allowEditing; }
			set
			{
				allowEditing = value;
				grid.ApplyEditing();
			}
		}
		private bool styled;
		// null until the column has a style of its own, which StyleNew makes
		public CellStyle Style
		{
			get { return styled ? new CellStyle(View) : null; }
		}
		public CellStyle StyleNew
		{
			get { styled = true; return new CellStyle(View); }
		}
	}

	public class ColumnCollection
	{
		private readonly C1FlexGrid grid;
		internal ColumnCollection(C1FlexGrid grid)
		{
			this.grid = grid;
		}
		public int Count
		{
			get { return grid.View.Columns.Count + 1; }
		}
		public Column this[int index]
		{
			get { return index == 0 ? grid.FixedColumn : (Column)grid.View.Columns[index - 1].Tag; }
		}
		public Column this[string name]
		{
			get
			{
				int index = IndexOf(name);
				return index < 0 ? null : this[index];
			}
		}
		internal int IndexOf(string name)
		{
			foreach (DataGridViewColumn c in grid.View.Columns)
				if (c.Name == name)
					return c.Index + 1;
			return -1;
		}
	}

	public class Row
	{
		private readonly C1FlexGrid grid;
		private readonly int index;
		internal Row(C1FlexGrid grid, int index)
		{
			this.grid = grid;
			this.index = index;
		}
		public object this[string colName]
		{
			get
			{
				int col = grid.ColumnIndex(colName);
				if (index == 0)
					return grid.View.Columns[col].HeaderText;
				if (grid.Table != null)
					return grid.Table.DefaultView[index - 1][grid.View.Columns[col].DataPropertyName];
				object value = grid.View.Rows[index - 1].Cells[col].Value;
				return value is DBNull ? null : value;
			}
			set
			{
				int col = grid.ColumnIndex(colName);
				if (index == 0)
					grid.View.Columns[col].HeaderText = Convert.ToString(value);
				else if (grid.Table != null)
					grid.Table.DefaultView[index - 1][grid.View.Columns[col].DataPropertyName] = value ?? DBNull.Value;
				else
					grid.View.Rows[index - 1].Cells[col].Value = value;
			}
		}
	}

	public class RowCollection
	{
		private readonly C1FlexGrid grid;
		internal RowCollection(C1FlexGrid grid)
		{
			this.grid = grid;
		}
		public int Count
		{
			get { return (grid.Table != null ? grid.Table.DefaultView.Count : grid.View.Rows.Count) + 1; }
			set
			{
				int rows = Math.Max(value, 1) - 1;
				while (grid.View.Rows.Count > rows)
					grid.View.Rows.RemoveAt(grid.View.Rows.Count - 1);
				while (grid.View.Rows.Count < rows)
					grid.View.Rows.Add();
			}
		}
		// Rows keep at least the DataGridView's own height: lower rows show no Chinese text under Mono.
		public int DefaultSize
		{
			get { return grid.View.RowTemplate.Height; }
			set { grid.View.RowTemplate.Height = Math.Max(value, grid.MinRowHeight); }
		}
		public Row this[int index]
		{
			get { return new Row(grid, index); }
		}
		public Row Add()
		{
			grid.View.Rows.Add();
			return this[Count - 1];
		}
		public void Remove(int index)
		{
			grid.View.Rows.RemoveAt(index - 1);
		}
	}

	public class C1FlexGrid : UserControl, ISupportInitialize
	{
		internal readonly DataGridView View = new DataGridView();
		internal readonly Column FixedColumn;
		internal DataTable Table;
		internal readonly int MinRowHeight;
		private readonly RowCollection rows;
		private readonly ColumnCollection cols;
		private object dataSource;
		private string columnInfo = "";
		private bool allowEditing = true;
		private Control editor;
		private int editRow, editCol;
		private bool placingEditor;
		private readonly List<Control> hookedEditors = new List<Control>();

		public event RowColEventHandler AfterEdit;
		public event RangeEventHandler AfterRowColChange;

		public C1FlexGrid()
		{
			FixedColumn = new Column(this, null);
			rows = new RowCollection(this);
			cols = new ColumnCollection(this);
			MinRowHeight = View.RowTemplate.Height;
			View.Dock = DockStyle.Fill;
			View.AllowUserToAddRows = false;
			View.AllowUserToDeleteRows = false;
			View.AutoGenerateColumns = false;
			View.RowHeadersWidth = 20;
			View.BackgroundColor = SystemColors.Window;
			View.CellBeginEdit += View_CellBeginEdit;
			View.CellEndEdit += delegate(object s, DataGridViewCellEventArgs e) { OnAfterEdit(e.RowIndex + 1, e.ColumnIndex + 1); };
			// A check box is taken as soon as it is ticked (by mouse or space bar), as the real grid does.
			View.CellContentClick += delegate { CommitCheckBox(); };
			View.KeyUp += delegate(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Space) CommitCheckBox(); };
			View.CurrentCellDirtyStateChanged += delegate { CommitCheckBox(); };
			View.CurrentCellChanged += delegate
			{
				if (AfterRowColChange != null)
					AfterRowColChange(this, new RangeEventArgs());
			};
			View.DoubleClick += delegate { OnDoubleClick(EventArgs.Empty); };
			Controls.Add(View);
		}

		public string ColumnInfo
		{
			get { return columnInfo; }
			set
			{
				columnInfo = value;
				Table = null;
				dataSource = null;
				View.DataSource = null;
				View.Rows.Clear();
				View.Columns.Clear();
				string[] parts = value.Split(new string[] { "Columns:" }, 2, StringSplitOptions.None);
				string[] head = parts[0].Split(',');
				int count = int.Parse(head[0]);
				var props = new Dictionary<int, Dictionary<string, string>>();
				if (parts.Length > 1)
				{
					foreach (string entry in parts[1].Split('\t'))
					{
						int brace = entry.IndexOf('{');
						if (brace < 0)
							continue;
						props[int.Parse(entry.Substring(0, brace))] = ParseProps(entry.Substring(brace + 1, entry.LastIndexOf('}') - brace - 1));
					}
				}
				for (int i = 1; i < count; i++)
				{
					Dictionary<string, string> p;
					props.TryGetValue(i, out p);
					p = p ?? new Dictionary<string, string>();
					string style;
					bool isBool = p.TryGetValue("Style", out style) && style.Contains("DataType:System.Boolean");
					DataGridViewColumn c = isBool ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
					if (isBool)
						c.ValueType = typeof(bool);
					c.DefaultCellStyle.DataSourceNullValue = null;
					c.SortMode = DataGridViewColumnSortMode.NotSortable;
					string v;
					c.Name = p.TryGetValue("Name", out v) ? v : "";
					c.HeaderText = p.TryGetValue("Caption", out v) ? v : "";
					if (p.TryGetValue("Width", out v))
					{
						int width = int.Parse(v);
						if (width > 0)
							c.Width = width;
						else
							c.Visible = false;
					}
					if (p.TryGetValue("Visible", out v) && v == "False")
						c.Visible = false;
					View.Columns.Add(c);
					Column col = new Column(this, c);
					if (p.TryGetValue("Editor", out v))
						col.Editor = v;
					if (p.TryGetValue("AllowEditing", out v) && v == "False")
						col.AllowEditing = false;
				}
				ApplyEditing();
			}
		}

		// Splits 'Name:"x";Width:50;Style:"a;b";' into its keys and values.
		private static Dictionary<string, string> ParseProps(string text)
		{
			var result = new Dictionary<string, string>();
			int i = 0;
			while (i < text.Length)
			{
				int colon = text.IndexOf(':', i);
				if (colon < 0)
					break;
				string key = text.Substring(i, colon - i).Trim();
				string value;
				if (colon + 1 < text.Length && text[colon + 1] == '"')
				{
					int close = text.IndexOf('"', colon + 2);
					value = text.Substring(colon + 2, close - colon - 2);
					i = close + 1;
				}
				else
				{
					int end = text.IndexOf(';', colon);
					if (end < 0)
						end = text.Length;
					value = text.Substring(colon + 1, end - colon - 1);
					i = end;
				}
				if (i < text.Length && text[i] == ';')
					i++;
				result[key] = value;
			}
			return result;
		}

		public object DataSource
		{
			get { return dataSource; }
			set
			{
				dataSource = value;
				Table = value as DataTable;
				View.DataSource = null;
				View.Rows.Clear();
				View.Columns.Clear();
				if (Table == null)
					return;
				foreach (DataColumn dc in Table.Columns)
				{
					DataGridViewColumn c = dc.DataType == typeof(bool) ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
					c.Name = dc.ColumnName;
					c.HeaderText = dc.Caption;
					c.DataPropertyName = dc.ColumnName;
					View.Columns.Add(c);
					new Column(this, c);
				}
				View.DataSource = Table;
				ApplyEditing();
			}
		}

		public bool AllowEditing
		{
			get { return allowEditing; }
			set
			{
				allowEditing = value;
				ApplyEditing();
			}
		}

		public RowCollection Rows
		{
			get { return rows; }
		}

		public ColumnCollection Cols
		{
			get { return cols; }
		}

		public int Row
		{
			get { return View.CurrentCell == null ? -1 : View.CurrentCell.RowIndex + 1; }
			set
			{
				if (value <= 0 || value >= Rows.Count)
				{
					View.CurrentCell = null;
					return;
				}
				int col = View.CurrentCell != null && View.Columns[View.CurrentCell.ColumnIndex].Visible ? View.CurrentCell.ColumnIndex : -1;
				for (int i = 0; col < 0 && i < View.Columns.Count; i++)
					if (View.Columns[i].Visible)
						col = i;
				if (col >= 0)
					View.CurrentCell = View.Rows[value - 1].Cells[col];
			}
		}

		public void SetData(int row, string colName, object value)
		{
			Rows[row][colName] = value;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		protected override void OnContextMenuChanged(EventArgs e)
		{
			View.ContextMenu = ContextMenu;
			base.OnContextMenuChanged(e);
		}

		internal int ColumnIndex(string name)
		{
			int index = cols.IndexOf(name);
			if (index < 0)
				throw new ArgumentException("Invalid column name: " + name);
			return index - 1;
		}

		internal void ApplyEditing()
		{
			foreach (DataGridViewColumn c in View.Columns)
				c.ReadOnly = !(allowEditing && ((Column)c.Tag).AllowEditing);
		}

		private void CommitCheckBox()
		{
			if (View.IsCurrentCellInEditMode && View.CurrentCell is DataGridViewCheckBoxCell)
				View.EndEdit();
		}

		private void OnAfterEdit(int row, int col)
		{
			if (AfterEdit != null)
				AfterEdit(this, new RowColEventArgs(row, col));
		}

		// A column whose Editor names a control of the form edits through that control: it is
		// shown over the cell, and its text goes into the cell.
		private void View_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			string name = ((Column)View.Columns[e.ColumnIndex].Tag).Editor;
			Form form = FindForm();
			if (string.IsNullOrEmpty(name) || form == null)
				return;
			Control[] found = form.Controls.Find(name, true);
			if (found.Length == 0)
				return;
			e.Cancel = true;
			editor = found[0];
			editRow = e.RowIndex;
			editCol = e.ColumnIndex;
			if (!hookedEditors.Contains(editor))
			{
				hookedEditors.Add(editor);
				Control hooked = editor;
				hooked.Leave += delegate { if (editor == hooked) EndEditorEdit(); };
				hooked.KeyDown += delegate(object s, KeyEventArgs k)
				{
					if (editor == hooked && (k.KeyCode == Keys.Enter || k.KeyCode == Keys.Escape))
					{
						EndEditorEdit();
						View.Focus();
					}
				};
				ComboBox combo = hooked as ComboBox;
				if (combo != null)
					combo.SelectedIndexChanged += delegate { if (editor == hooked && !placingEditor) CommitEditor(); };
				else
					hooked.TextChanged += delegate { if (editor == hooked && !placingEditor) CommitEditor(); };
			}
			Rectangle cell = View.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
			placingEditor = true;
			editor.Bounds = new Rectangle(editor.Parent.PointToClient(View.PointToScreen(cell.Location)), cell.Size);
			string text = Convert.ToString(View.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
			if (editor is ComboBox)
				((ComboBox)editor).SelectedIndex = ((ComboBox)editor).FindStringExact(text);
			else
				editor.Text = text;
			placingEditor = false;
			editor.Visible = true;
			editor.BringToFront();
			editor.Focus();
		}

		private void CommitEditor()
		{
			View.Rows[editRow].Cells[editCol].Value = editor.Text;
			OnAfterEdit(editRow + 1, editCol + 1);
		}

		private void EndEditorEdit()
		{
			editor.Visible = false;
			editor = null;
		}
	}
}
