/*
 * Checks that the grid the forms use behaves as they need: columns named at their designer
 * indices, binding to a DataTable, edits through the editor combo raising AfterEdit, and row
 * counts on an unbound grid. View reaches the single DataGridView the grid holds as a child
 * control, so tests can drive its cells directly. Grid indices run one ahead of the view's, as the
 * checks below show.
 */
using System.Data;
using System.Linq;
using System.Windows.Forms;
using C1.Win.C1FlexGrid;
using Xunit;

namespace BXD.Tests
{
	/// <summary>
	/// The grid stand-in as the forms use it.
	/// </summary>
	public class GridTests
	{
		public GridTests()
		{
			Db.Reset();
		}

		private static DataGridView View(C1FlexGrid grid)
		{
			// Single throws unless there is exactly one DataGridView child.
			return grid.Controls.OfType<DataGridView>().Single();
		}

		[Fact]
		public void Designer_column_info_names_the_columns_at_their_indices()
		{
			using (FrmEdit edit = new FrmEdit())
			using (FrmFlowEdit flow = new FrmFlowEdit())
			{
				var g = Ui.Get<C1FlexGrid>(edit, "c1FlexGrid1");
				Assert.Equal(17, g.Cols.Count);
				Assert.Equal("行号", g.Cols[1].Name);
				Assert.Equal("费用名称", g.Cols[3].Name);
				Assert.Equal("ID", g.Cols[8].Name);
				Assert.False(g.Cols["费用编号"].Visible);
				Assert.False(g.Cols["费用编号"].AllowEditing);
				var f = Ui.Get<C1FlexGrid>(flow, "c1FlexGrid1");
				Assert.Equal("需要全部通过", f.Cols[7].Name);
				// 需要全部通过 is grid column 7 but view column 6, where it is a checkbox column of type
				// bool.
				Assert.IsType<DataGridViewCheckBoxColumn>(View(f).Columns[6]);
				Assert.Equal(typeof(bool), View(f).Columns[6].ValueType);
			}
		}

		[Fact]
		public void Bound_table_gives_a_row_per_record_and_a_ticked_box_reads_True()
		{
			DataTable dt = Data.GetDataTable("select cast(0 as bit) as 选择,cDeptCode as ID from sb_Department");
			using (Form form = new Form())
			{
				var g = new ZhiBanCommon.MyC1FlexGrid();
				form.Controls.Add(g);
				form.Show();
				g.DataSource = dt;
				// The header row plus one per sb_Department row; three grid columns for two
				// selected fields.
				Assert.Equal(4, g.Rows.Count);
				Assert.Equal(3, g.Cols.Count);
				DataGridView view = View(g);
				view.CurrentCell = view.Rows[1].Cells[0];
				// what a mouse click on the box does
				Ui.Call(view, "OnCellContentClick", new DataGridViewCellEventArgs(0, 1));
				// View row 1 is grid row 2; the tick reaches the bound DataTable and makes row 2
				// the grid's current row.
				Assert.Equal("True", g.Rows[2]["选择"].ToString());
				Assert.Equal(true, dt.Rows[1]["选择"]);
				Assert.Equal(2, g.Row);
			}
		}

		[Fact]
		public void An_edit_through_the_editor_control_sets_the_cell_and_raises_AfterEdit()
		{
			using (FrmEdit edit = new FrmEdit())
			{
				edit.Show();
				Ui.Click(edit, "btnAdd");
				var g = Ui.Get<C1FlexGrid>(edit, "c1FlexGrid1");
				var combo = Ui.Get<ComboBox>(edit, "comboBox1");
				RowColEventArgs seen = null;
				g.AfterEdit += (s, e) => seen = e;
				DataGridView view = View(g);
				// View cell (0,2) is grid cell (1,3), the 费用名称 column, which is where AfterEdit
				// reports.
				view.CurrentCell = view.Rows[0].Cells[2];
				view.BeginEdit(true);
				Assert.True(combo.Visible);
				combo.SelectedIndex = 1;
				Assert.Equal(1, seen.Row);
				Assert.Equal(3, seen.Col);
				Assert.Equal("办公费", g.Rows[1]["费用名称"]);
				// FrmEdit's own AfterEdit takes the code of the picked fee
				Assert.Equal("62", g.Rows[1]["费用编号"]);
			}
		}

		[Fact]
		public void Rows_count_add_and_remove_shape_the_unbound_rows()
		{
			using (FrmFlowEdit flow = new FrmFlowEdit())
			{
				var g = Ui.Get<C1FlexGrid>(flow, "c1FlexGrid1");
				// Count 3 gives the header and two empty rows; Add makes four.
				g.Rows.Count = 3;
				g.Rows.Add();
				g.Rows[2]["角色"] = "财务";
				Assert.Equal(4, g.Rows.Count);
				Assert.Null(g.Rows[1]["角色"]);
				// Removing row 1 moves the 财务 row from 2 up to 1.
				g.Rows.Remove(1);
				Assert.Equal(3, g.Rows.Count);
				Assert.Equal("财务", g.Rows[1]["角色"]);
				g.Rows.Count = 1;
				Assert.Equal(1, g.Rows.Count);
			}
		}
	}
}
